using OpenTK.Mathematics;
using OpenTK.Windowing.Common.Input;

namespace GraphicsManager.Objects.Core;

/// <summary>
/// A clickable part of a control, relative to the control's location
/// </summary>
public class SubHitBox
{
    public Vector2i Location { get; set; }
    public Vector2i Size { get; set; }
    public bool MouseInside { get; set; }
    public MouseCursor HoverMouse { get; set; } = MouseCursor.Default;

    public event Func<SubHitBox, Task> Clicked;

    public void SendClick() => Clicked?.Invoke(this);
}
