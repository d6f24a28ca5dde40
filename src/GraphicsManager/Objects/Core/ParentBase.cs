/*
 * Holds child controls inside a rectangle and draws them clipped to it. Draw narrows the incoming
 * clip box with UpdateScissorBox and draws this rectangle from the Last* values that call saves.
 * It loads any unloaded child on the way and restores the GL scissor after each child and at the
 * end. ParentResize re-places loaded children from their Anchor and Distance and recurses into
 * child parents whose size changed. BlockDraw is set around each batch of child moves or loads.
 */
using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;

namespace GraphicsManager.Objects.Core;

/// <summary>
/// A Rectangle that holds controls, drawn clipped to it and placed relative to it
/// </summary>
public abstract class ParentBase : Rectangle, IParent
{
    protected ParentBase(Texture? texture) : base(texture)
    {
    }

    public ControlList Controls { get; } = new();
    public Vector2i Position => Location;
    public bool IgnoreVisForChildren { get; set; }
    public int LastX { get; private set; }
    public int LastY { get; private set; }
    public int LastSX { get; private set; }
    public int LastSY { get; private set; }
    public int LastSW { get; private set; }
    public int LastSH { get; private set; }
    public int OldWidth { get; private set; }
    public int OldHeight { get; private set; }

    /// <summary>
    /// Each level of nesting adds its own X or Y to the point before passing it on to its parent.
    /// </summary>
    public float IntToWindow(float p, bool Y = false) => Parent.IntToWindow(p + (Y ? Location.Y : Location.X), Y);

    public override void SetLocation(int x, int y)
    {
        BlockDraw = true;
        base.SetLocation(x, y);
        for (int i = 0; i < Controls.Length; i++)
        {
            if (Controls[i].Loaded)
                Controls[i].SetLocation(Controls[i].Location.X, Controls[i].Location.Y);
        }
        BlockDraw = false;
        TryDraw();
    }

    /// <summary>
    /// moves the parent's origin and clip box to this control; false where nothing of it is visible
    /// </summary>
    public bool UpdateScissorBox(ref int x, ref int y, ref int sx, ref int sy, ref int sw, ref int sh, int left, int top, int right, int bottom, bool SetScissor)
    {
        // Example with parent origin 0, clip 0..480 and a control at X 20 with width 120: x
        // becomes 20, ex is min(480, 140) = 140, sx is max(0, 20) = 20 and sw is 120. Under a clip
        // of 50..110 the same control gets sx 50 and sw 60.
        x += Location.X;
        y += Location.Y;
        // ex and ey use the old sx and sw, so they are taken before sx and sy change.
        int ex = Math.Min(sx + sw, x + Size.X) - right, ey = Math.Min(sy + sh, y + Size.Y) - bottom;
        sx = Math.Max(sx, x) + left;
        sy = Math.Max(sy, y) + top;
        sw = ex - sx;
        sh = ey - sy;
        if (sw <= 0 || sh <= 0)
            return false;
        LastX = x;
        LastY = y;
        LastSX = sx;
        LastSY = sy;
        LastSW = sw;
        LastSH = sh;
        if (SetScissor)
            GL.Scissor(sx, Window.CS.Y - sy - sh, sw, sh);
        return true;
    }

    public void DrawBase() => base.Draw(LastX, LastY, LastSX, LastSY, LastSW, LastSH);

    public override void Draw(int x, int y, int sx, int sy, int sw, int sh)
    {
        // The incoming box is kept because the ref call overwrites it; the scissor is reset to it
        // on the way out.
        int px = sx, py = sy, pw = sw, ph = sh;
        if (!Loaded || !Visible || !UpdateScissorBox(ref x, ref y, ref sx, ref sy, ref sw, ref sh, 0, 0, 0, 0, true))
            return;
        DrawBase();
        for (int i = 0; i < Controls.Length; i++)
        {
            var c = Controls[i];
            if (!c.Loaded)
            {
                BlockDraw = true;
                c.LoadToParent(this, Window);
                BlockDraw = false;
            }
            // A child lying wholly outside this control is skipped. One at X -30 with width 20
            // ends at -10 and is skipped, while one ending exactly at 0 still reaches its Draw.
            if (c.Location.X >= Size.X || c.Location.Y >= Size.Y || c.Location.X + c.Size.X < 0 || c.Location.Y + c.Size.Y < 0)
                continue;
            c.Draw(x, y, sx, sy, sw, sh);
            GL.Scissor(sx, Window.CS.Y - sy - sh, sw, sh);
        }
        OldWidth = Size.X;
        OldHeight = Size.Y;
        GL.Scissor(px, Window.CS.Y - py - ph, pw, ph);
    }

    public virtual void ResizeDraw(int x, int y, int sx, int sy, int sw, int sh) => Draw(x, y, sx, sy, sw, sh);

    public override void LoadToParent(IParent Parent, IWindow Window)
    {
        if (Loaded)
            return;
        base.LoadToParent(Parent, Window);
        for (int i = 0; i < Controls.Length; i++)
            Controls[i].LoadToParent(this, Window);
    }

    public override void Clean()
    {
        for (int i = 0; i < Controls.Length; i++)
            Controls[i].Clean();
        base.Clean();
    }

    public virtual void ReportSizeUpdate(IRenderObject Control)
    {
    }

    /// <summary>
    /// lays the children out by their Anchor and Distance after this control's size changed
    /// </summary>
    public virtual void ParentResize()
    {
        BlockDraw = true;
        for (int i = 0; i < Controls.Length; i++)
        {
            var c = Controls[i];
            if (!c.Loaded)
                continue;
            // A child with neither vertical edge bit gets Top, and one with neither horizontal bit
            // gets Left, so each axis has an edge to keep. This changes the child's stored Anchor.
            if ((c.Anchor & (ObjectAnchor.Top | ObjectAnchor.Bottom)) == 0)
                c.Anchor |= ObjectAnchor.Top;
            if ((c.Anchor & (ObjectAnchor.Left | ObjectAnchor.Right)) == 0)
                c.Anchor |= ObjectAnchor.Left;
            var (x, w) = Place(c.Anchor, ObjectAnchor.Left, ObjectAnchor.Right, ObjectAnchor.PreventWidthChange, c.Location.X, c.Size.X, c.Distance.X, Size.X);
            var (y, h) = Place(c.Anchor, ObjectAnchor.Top, ObjectAnchor.Bottom, ObjectAnchor.PreventHeightChange, c.Location.Y, c.Size.Y, c.Distance.Y, Size.Y);
            bool sizeupdate = w != c.Size.X || h != c.Size.Y;
            c.SetSize(w, h);
            c.SetLocation(x, y);
            if ((c.Anchor & (ObjectAnchor.PreventWidthChange | ObjectAnchor.PreventHeightChange)) != 0)
                c.ForceDistanceUpdate(this);
            if (sizeupdate && c is IParent p)
                p.ParentResize();
        }
        BlockDraw = false;
    }

    private static (int, int) Place(ObjectAnchor a, ObjectAnchor start, ObjectAnchor end, ObjectAnchor center, int loc, int size, int dist, int space)
    {
        // When centred, the child sits in the middle of the span from its current location to
        // Distance before the far edge, and its size is kept. For example, loc 10, size 20, dist
        // 30 and space 100 give 10 + 40 / 2 = 30.
        if ((a & center) == center)
            return (loc + (space - dist - size - loc) / 2, size);
        // Otherwise a start edge keeps the location, and a lone end edge puts the child Distance
        // from the far edge. An end edge also stretches the width to that edge. Left|Right with
        // loc 10, dist 10 and space 200 gives (10, 180); Right alone with size 50 gives (140, 50).
        int l = (a & start) == start ? loc : space - dist - size;
        return (l, (a & end) == end ? space - dist - l : size);
    }
}
