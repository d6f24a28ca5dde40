using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Common.Input;

namespace GraphicsManager.Objects.Core
{
    /// <summary>
    /// An Element of the Tree Structure of IParent. Only handels Size and Location
    /// </summary>
    public abstract class RenderObjectCore : IRenderObject
    {
        /// <summary>
        /// <see langword="true"/> if this Object is loaded
        /// </summary>
        public bool Loaded { get; protected set; }

        /// <summary>
        /// When this is cleared while the mouse is still marked inside but the window hovers
        /// another control, mi is reset and MouseLeave is raised directly. This catches a leave
        /// that a fast move skipped.
        /// </summary>
        private bool stopNextHover;
        /// <summary>
        /// <see langword="true"/> if you move the mouse too fast it can skipp inside this control. StopNextHover prevents that
        /// </summary>
        public bool StopNextHover { get => stopNextHover; set { stopNextHover = value; if (!value && MouseInside && Window != null) if (Window.HoveringControl != this) { mi = false; MouseLeave?.Invoke(this); } } }

        /// <summary>
        /// This is true only if every RenderObjectCore ancestor also reports it. The walk stops at
        /// the first parent of another type.
        /// </summary>
        private bool mip;
        /// <summary>
        /// true if the Mouse is Inside ControlPath
        /// </summary>
        public bool MouseInsidePath { get => Parent is RenderObjectCore c ? c.MouseInsidePath && mip : mip; internal set => mip = value; }

        /// <summary>
        /// internal for setting IsVisible
        /// </summary>
        public virtual void NotifiNotVisible() => IsVisible = false;

        /// <summary>
        /// This counts draw blocks. Any nonzero value blocks drawing, negative included, so
        /// AddBlockDraw and RemoveBlockDraw must be paired. A parent's blocks also apply to its
        /// children.
        /// </summary>
        protected int bd;

        /// <summary>
        /// <see langword="true"/> if this Object or any of its parents wants to ignore draw calls
        /// </summary>
        public bool BlockDraw { get => Parent == null ? bd != 0 : Parent.BlockDraw || bd != 0; set { if (value) AddBlockDraw(); else RemoveBlockDraw(); } }

        /// <summary>
        /// Increment and decrement are not atomic, so both go through this lock.
        /// </summary>
        private readonly object BD_LOCK = new();

        /// <summary>
        /// ContextMenu
        /// </summary>
        public BetterContextMenu ContextMenu { get; set; }

        /// <summary>
        /// private info for Draw managent
        /// </summary>
        public Vector2i Distance { get; set; }

        /// <summary>
        /// AnchorType for better auto design
        /// </summary>
        public ObjectAnchor Anchor { get; set; } = ObjectAnchor.Left | ObjectAnchor.Top;

        /// <summary>
        /// <see langword="true"/> if you want to IgnoreHover with the control
        /// </summary>
        public bool IgnoreHover { get; set; }

        public bool AllowHoverFromBehind { get; set; }

        /// <summary>
        /// IsVisible needs both this flag and Visible.
        /// </summary>
        private bool iv;
        /// <summary>
        /// true if the Control is inside a container and thus not visible and drawn
        /// </summary>
        public bool IsVisible { get => iv && Visible; protected set => iv = value; }

        public virtual Vector4i Margins { get; set; }

        /// <summary>
        /// The MouseInside setter ignores writes while Window is null and raises events only on a
        /// real change.
        /// </summary>
        private bool mi;

        /// <summary>
        /// <see langword="true"/> if the Mouse is inside the AnchoredRenderObject (will be <see langword="false"/> if mouse is inside Parent but not this Object)
        /// </summary>
        public bool MouseInside { get => mi; set { if (mi == value)return; if (Window == null)return; mi = value; if (value) { MouseEnter?.Invoke(this); return; } MouseLeave?.Invoke(this); } }

        /// <summary>
        /// the Parent of the AnchoredRenderObject
        /// </summary>
        public IParent Parent { get; internal set; }

        protected Vector2i loc_;
        /// <summary>
        /// Location of the Control
        /// </summary>
        public virtual Vector2i Location { get => loc_; set => SetLocation(value.X, value.Y); }

        /// <summary>
        /// an Object you want to store in this Object
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Showing redraws this control, while hiding redraws the parent so the area it covered is
        /// repainted.
        /// </summary>
        private bool _Visible = true;
        /// <summary>
        /// <see langword="true"/> for Disableing Render and Events. <see langword="false"/> makes NOT visible but only <see cref="IsVisible"/> <see langword="false"/>
        /// </summary>
        public virtual bool Visible { get => _Visible; set { _Visible = value; if (value) TryDraw(); else Parent?.TryDraw(); } }

        protected Vector2i size_;
        /// <summary>
        /// Size of the Control
        /// </summary>
        public virtual Vector2i Size { get => size_; set => SetSize(value.X, value.Y); }

        protected Vector2 laf, saf;
        public Vector2 LocationAsFloat => laf;
        public Vector2 SizeAsFloat => saf;

        /// <summary>
        /// window this Object is drawn On
        /// </summary>
        public IWindow Window { get; internal set; }

        /// <summary>
        /// For User Focusing
        /// </summary>
        public virtual void Focus() { }

        /// <summary>
        /// For Focusing
        /// </summary>
        public virtual void UnFocus() { }

        /// <summary>
        /// updates <see cref="Distance"/> to the right value
        /// </summary>
        public void ForceDistanceUpdate()
        {
            // Without a parent there is nothing to measure against, so Distance keeps its value.
            if (Parent == null) return;
            // Distance is the gap from this control's right and bottom edges to the parent's,
            // using the window's CS when the parent is a window. For example, parent width 800,
            // location X 50 and width 100 give 650.
            ForceDistanceUpdate(Parent);
        }

        /// <summary>
        /// updates <see cref="Distance"/> to the right value
        /// </summary>
        /// <param name="parent">the parent to measure the distance against</param>
        public void ForceDistanceUpdate(IParent parent) => Distance = parent is IWindow w ? new(w.CS.X - Size.X - Location.X, w.CS.Y - Size.Y - Location.Y) : new(parent.Size.X - Size.X - Location.X, parent.Size.Y - Size.Y - Location.Y);

        /// <summary>
        /// Adds a draw block
        /// </summary>
        public void AddBlockDraw() { lock (BD_LOCK) bd++; }

        /// <summary>
        /// Removes a draw block
        /// </summary>
        public void RemoveBlockDraw() { lock (BD_LOCK) bd--; }

        /// <summary>
        /// Changes the location of the control
        /// </summary>
        /// <param name="xy">quad size</param>
        public virtual void SetLocation(int xy) => SetLocation(xy, xy);

        /// <summary>
        /// Changes the location of the control
        /// </summary>
        /// <param name="x">x size</param>
        /// <param name="y">y size</param>
        public virtual void SetLocation(int x, int y)
        {
            loc_.X = x;
            loc_.Y = y;
            // Passing true asks for a redraw after the coordinates are recomputed.
            UpdateOpenGLCords(true);
        }

        /// <summary>
        /// Changes the size of the control
        /// </summary>
        /// <param name="wh">width+Height</param>
        /// <param name="UpdateOpenGLCords">update <see cref="LocationAsFloat"/> and <see cref="SizeAsFloat"/> values</param>
        /// <param name="TrigerSizeEvent">if true Trigers the Parents SizeChanged Event</param>
        /// <param name="TrigerParentSizeEvent">if true running <see cref="IParent.ReportSizeUpdate(RenderObjectCore)"/> on <see cref="Parent"/></param>
        /// <param name="TryDraw">tries to draw the Control again</param>
        /// <param name="UpdateDistance">makes shure the <see cref="IWindow.WindowResized"/> works</param>
        public virtual void SetSize(int wh, bool UpdateOpenGLCords = true, bool TrigerSizeEvent = true, bool TrigerParentSizeEvent = true, bool TryDraw = true, bool UpdateDistance = false)
        {
            // This gives a square size, with width and height both set to wh.
            SetSize(wh, wh, UpdateOpenGLCords, TrigerSizeEvent, TrigerParentSizeEvent, TryDraw, UpdateDistance);
        }

        /// <summary>
        /// Changes the size of the control
        /// </summary>
        /// <param name="w">width</param>
        /// <param name="h">height</param>
        /// <param name="UpdateOpenGLCords">update <see cref="LocationAsFloat"/> and <see cref="SizeAsFloat"/> values</param>
        /// <param name="TrigerSizeEvent">if true Trigers the Parents SizeChanged Event</param>
        /// <param name="TrigerParentSizeEvent">if true running <see cref="IParent.ReportSizeUpdate(RenderObjectCore)"/> on <see cref="Parent"/></param>
        /// <param name="TryDraw">tries to draw the Control again</param>
        /// <param name="UpdateDistance">makes shure the <see cref="IWindow.WindowResized"/> works</param>
        public virtual void SetSize(int w, int h) => SetSize(w, h, true);

        /// <summary>
        /// The order is: size first, then coordinates or a draw, then SizeChanged, then the parent.
        /// Without a parent, Distance and ReportSizeUpdate are skipped.
        /// </summary>
        public virtual void SetSize(int w, int h, bool UpdateOpenGLCords = true, bool TrigerSizeEvent = true, bool TrigerParentSizeEvent = true, bool TryDraw = true, bool UpdateDistance = false)
        {
            size_.X = w;
            size_.Y = h;

            // TryDraw is forwarded, so at most one redraw is requested in either branch.
            if (UpdateOpenGLCords) this.UpdateOpenGLCords(TryDraw);
            else if (TryDraw)
                this.TryDraw();
            if (TrigerSizeEvent) SizeChanged?.Invoke(this);

            if (Parent == null) return;

            // This is off by default. Pass true when Distance must stay current for window
            // resizing.
            if (UpdateDistance) ForceDistanceUpdate(Parent);
            if (TrigerParentSizeEvent) Parent.ReportSizeUpdate(this);
        }

        /// <inheritdoc cref="DrawSelf"/>
        public abstract void DrawSelf();

        public abstract void Draw(int x, int y, int sx, int sy, int sw, int sh);

        /// <inheritdoc cref="TryDraw"/>
        public abstract void TryDraw();

        /// <summary>
        /// Call for Window Draw
        /// </summary>
        protected virtual void CallWindowLoaded() => WindowLoaded?.Invoke(this);

        /// <inheritdoc cref="UpdateOpenGLCords(Boolean)"/>
        public abstract void UpdateOpenGLCords(bool draw = false);

        /// <summary>
        /// The handler's returned task is not awaited.
        /// </summary>
        public virtual void TrigerClick() => Clicked?.Invoke(this);

        public abstract void LoadToParent(IParent Parent, IWindow Window);

        /// <inheritdoc cref="SendFilesEvent(String[])"/>
        public void SendFilesEvent(string[] Files) => FilesDroped?.Invoke(this, Files);

        public virtual void SendClipEvent(string ClipString) { }
        public virtual void SendKeyEvent(KeyboardKeyEventArgs KeyArgs)  { }

        /// <inheritdoc cref="Clean"/>
        public abstract void Clean();

        public virtual MouseCursor HoverMouse { get; set; } = MouseCursor.Default;

        public List<SubHitBox> SubHitBoxes { get; } = [];

        /// <summary>
        /// Handlers return a Task, but a multicast invocation yields only the last handler's task,
        /// and the invocations shown do not await it.
        /// </summary>
        public event Func<IRenderObject, Task> Clicked;
        public event Func<IRenderObject, string[], Task> FilesDroped;
        public event Func<IRenderObject, Task> MouseEnter;
        public event Func<IRenderObject, Task> MouseLeave;
        public event Func<IRenderObject, Task> SizeChanged;
        public event Func<IRenderObject, Task> WindowLoaded;
    }
}
