/*
 * Contract every drawable control meets. It covers placement (Anchor, Location, Size, Distance),
 * visibility and hover state with an optional cursor, sub hit boxes and a free Tag. Methods let a
 * parent attach it with LoadToParent, draw it, clean it up and forward focus, key, clipboard and
 * file-drop input to it. Click and file-drop events carry async handlers.
 */
using GraphicsManager.Enums;
using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Common.Input;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GraphicsManager.Interfaces
{
    public interface IRenderObject
    {
        public bool Loaded { get; }
        public ObjectAnchor Anchor { get; set; }
        public Vector2i Location { get; set; }
        public Vector2i Size { get; set; }
        public Vector2i Distance { get; set; }
        public bool Visible { get; set; }
        public bool IsVisible { get; }
        public bool IgnoreHover { get; set; }
        public bool AllowHoverFromBehind { get; set; }
        public bool MouseInside { get; set; }
        public MouseCursor HoverMouse { get; set; }
        public List<SubHitBox> SubHitBoxes { get; }
        public object Tag { get; set; }

        public void NotifiNotVisible();
        public void SetSize(int w, int h);
        public void SetLocation(int x, int y);
        public void ForceDistanceUpdate(IParent parent);
        /// <summary>
        /// Takes the same six ints as IParent.ResizeDraw, the values a parent keeps as LastX to
        /// LastSH.
        /// </summary>
        public void Draw(int x, int y, int sx, int sy, int sw, int sh);
        public void LoadToParent(IParent Parent, IWindow Window);
        public void Clean();
        public void Focus();
        public void UnFocus();
        public void SendClipEvent(string ClipString);
        public void SendKeyEvent(KeyboardKeyEventArgs KeyArgs);
        public void SendFilesEvent(string[] Files);

        /// <summary>
        /// Handlers return a Task, so they can be async methods.
        /// </summary>
        public event Func<IRenderObject, Task> Clicked;
        public event Func<IRenderObject, string[], Task> FilesDroped;
    }
}
