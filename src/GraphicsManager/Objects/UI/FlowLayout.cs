/*
 * Stacks child controls vertically, placing each one below the previous with SpaceBetweenObjects
 * pixels between them. It stretches non-label children to its own width and scrolls by moving
 * their locations. ScrollSum holds the total stacked height and is maintained by the add, remove
 * and size-report handlers, and MaxScrollValue derives from it. Mouse wheel events only build up a
 * pixel distance in dist; a timer later turns that into a ScrollValue change applied through
 * Window.Invoke, which shifts every child and redraws the parent. ResizeDraw reuses pixels already
 * drawn in the front buffer where its anchor allows, painting only the newly exposed strip when it
 * grows taller.
 */
using System;
using System.Threading.Tasks;
using System.Timers;

using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects.Core;

using OpenTK.Graphics.OpenGL;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;

namespace GraphicsManager.Objects;

public class FlowLayout : ParentBase, IFlow {
    /// <summary>
    /// This timer drains dist. It fires every 50 ms unless ScrollUpdatesInterval changes it, and it
    /// stops itself once no distance is pending.
    /// </summary>
    private Timer t;
    /// <summary>
    /// Pending wheel scroll in pixels, where positive values head toward the top. It is reset to 0
    /// on every ScrollValue assignment.
    /// </summary>
    private int dist;

    /// <summary>
    /// Pixels scrolled per wheel step: an OffsetY of 1 adds 30 to dist.
    /// </summary>
    public uint HScrollPixels { get; set; } = 30;

    public FlowLayout(Texture? texture = null) : base(texture) {
        AllowHoverFromBehind = true;
        t = new Timer(50);
        t.Enabled = true;
        t.Elapsed += TOnElapsed;
        Controls.ControlAdded += ControlsOnControlAdded;
        Controls.ControlRemoved += ControlsOnControlRemoved;
    }

    public int SpaceBetweenObjects { get; set; } = 0;

    /// <summary>
    /// Rebuilds ScrollSum from the heights plus one gap between each pair of children. For example,
    /// heights 20 and 30 with spacing 5 give 25 + 35 - 5 = 55.
    /// </summary>
    public void ForceScrollUpdate() {
        ScrollSum = 0;
        for (int i = 0; i < Controls.Length; i++) {
            ScrollSum += (uint)(Controls[i].Size.Y + SpaceBetweenObjects);
        }

        ScrollSum -= (uint)SpaceBetweenObjects;
    }

    public double ScrollUpdatesInterval {
        get => t.Interval;
        set => t.Interval = value;
    }

    [Obsolete("Not Working", true)]
    public void ScrollToControl(IRenderObject Control) {
        if (Controls.Length < 1 || !Controls.Contains(Control)) {
            throw new Exception("Control does not exist");
        }

        if (Control.Location.Y >= 0 && Control.Location.Y + Control.Size.Y <= Size.Y) {
            return;
        }

        int c = Controls.IndexOf(Control);
        bool end = false;
        if (Controls.Length - 1 - c < c) {
            end = true;
        }

        int y = 0;
        if (Control.Location.Y + Control.Size.Y >= Size.Y) {
            y = Size.Y - Control.Size.Y;
        }

        int sh = y + Control.Size.Y;
        BlockDraw = true;
        bool foundstart = false;
        uint cSum;
        if (end) {
            for (int i = c + 1; i < Controls.Length; i++) {
                sh += Controls[i].Size.Y;
            }

            for (int i = Controls.Length - 1; i >= 0; i--) {
                sh -= Controls[i].Size.Y;
                Controls[i].Location = new Vector2i(Controls[i].Location.X, sh);
            }
        } else {
            for (int i = c; i >= 0; i--) {
                sh -= Controls[i].Size.Y;
            }

            for (int i = 0; i < Controls.Length; i++) {
                sh += Controls[i].Size.Y;
                Controls[i].Location = new Vector2i(Controls[i].Location.X, sh);
            }
        }

        cSum = ScrollSum;

        for (int i = Controls.Length - 1; i >= 0; i--) {
            if (Controls[i].Location.Y + Controls[i].Size.Y < 0 || Controls[i].Location.Y > Size.Y) {
                Controls[i].Visible = false;
            }

            cSum -= (uint)Controls[i].Size.Y;
            if (!foundstart && Controls[i].Location.Y <= 0) {
                foundstart = true;
                ScrollValueBackEnd = cSum - (uint)Controls[i].Location.Y;
            }
        }

        BlockDraw = false;
        if (Parent != null) {
            Parent.TryDraw();
        }
    }

    public void ScrollToTop() {
        ScrollValue = 0;
    }

    public void ScrollToBottom() {
        ScrollValue = MaxScrollValue;
    }

    /// <summary>
    /// Called when a child's size changes: every later child is moved by the amount that restores
    /// the gap after it, and then ScrollSum is recomputed. For example, a child at Y 0 that grows
    /// from 20 to 30, with spacing 5 and the next child at Y 25, gives t = 0 + 30 + 5 - 25 = 10, so
    /// all later children move down 10.
    /// </summary>
    public override void ReportSizeUpdate(IRenderObject Control) {
        BlockDraw = true;
        int i = Controls.IndexOf(Control);
        if (i < Controls.Length - 1) {
            int t = Control.Location.Y + Control.Size.Y + SpaceBetweenObjects - Controls[i + 1].Location.Y;
            Vector2i v = new Vector2i(0, t);

            for (int j = i + 1; j < Controls.Length; j++) {
                Controls[j].Location += v;
            }
            ForceScrollUpdate();
        } else {
            ForceScrollUpdate();
        }

        BlockDraw = false;
    }

    /// <summary>
    /// After a removal the children are restacked from the first one. The first child is pulled up
    /// to 0 only if it sat below the top, each following child is placed under its predecessor, and
    /// ScrollSum is rebuilt as heights plus gaps.
    /// </summary>
    private Task ControlsOnControlRemoved() {
        ScrollSum = 0;
        if (Controls.Length < 1) {
            return Task.CompletedTask;
        }

        if (Controls[0].Location.Y > 0) {
            Controls[0].Location = new Vector2i(0);
        }

        bool foundstart = false;
        ScrollSum = (uint)(Controls[0].Size.Y + SpaceBetweenObjects);
        for (int i = 1; i < Controls.Length; i++) {
            Controls[i].Location = new Vector2i(0, Controls[i - 1].Location.Y + Controls[i - 1].Size.Y + SpaceBetweenObjects);
            if (Controls[i].Location.Y >= 0 && !foundstart) {
                foundstart = true;
                ScrollValueBackEnd = ScrollSum - (uint)Controls[i].Location.Y;
            }

            ScrollSum += (uint)(Controls[i].Size.Y + SpaceBetweenObjects);
        }

        ScrollSum -= (uint)SpaceBetweenObjects;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The gap is added only when children already exist, so a first child adds just its height to
    /// ScrollSum. An index inside the list takes that child's place and pushes it and every later
    /// child down by the new height plus the gap; any other index appends below the last child.
    /// </summary>
    private Task ControlsOnControlAdded(int index, IRenderObject arg) {
        ScrollSum += (uint)(arg.Size.Y + (Controls.Length > 0 ? SpaceBetweenObjects : 0));
        if (Controls.Length > 0) {
            if (index < Controls.Length) {
                arg.Location = Controls[index].Location;
                Controls[index].Location = new Vector2i(arg.Location.X, Controls[index].Location.Y + arg.Size.Y + SpaceBetweenObjects);

                for (int i = index + 1; i < Controls.Length; i++) {
                    Controls[i].Location = new Vector2i(0, Controls[i - 1].Location.Y + Controls[i - 1].Size.Y + SpaceBetweenObjects);
                }
            } else {
                arg.Location = new Vector2i(0, Controls[Controls.Length - 1].Location.Y + Controls[Controls.Length - 1].Size.Y + SpaceBetweenObjects);
            }
        } else {
            arg.Location = new Vector2i(0);
        }

        // Records each grandchild's distance from the container's right and bottom edges before
        // the width change below, so that anchored grandchildren can keep those distances.
        if (arg is IParent c) {
            for (int i = 0; i < c.Controls.Length; i++) {
                c.Controls[i].Distance = new Vector2i(c.Size.X - c.Controls[i].Size.X - c.Controls[i].Location.X, c.Size.Y - c.Controls[i].Size.Y - c.Controls[i].Location.Y);
            }
        }

        // Non-label children are stretched to the flow's width; labels keep their own size.
        if (arg is not ILabel) {
            arg.Size = new Vector2i(Size.X, arg.Size.Y);
        }

        // Lays the grandchildren out again after the width change. A grandchild with no vertical
        // anchor gets Top, and one with no horizontal anchor gets Left. Right or Bottom anchoring
        // stretches it to keep the recorded distance. For example, X 10 and width 30 in a 100-wide
        // container give Distance.X 60, and after widening to 200 a Left|Right child becomes 200 -
        // 60 - 10 = 130 wide.
        if (arg is IParent c2) {
            for (int i = 0; i < c2.Controls.Length; i++) {
                bool t = (c2.Controls[i].Anchor & ObjectAnchor.Top) == ObjectAnchor.Top;
                bool l = (c2.Controls[i].Anchor & ObjectAnchor.Left) == ObjectAnchor.Left;
                bool r = (c2.Controls[i].Anchor & ObjectAnchor.Right) == ObjectAnchor.Right;
                bool b = (c2.Controls[i].Anchor & ObjectAnchor.Bottom) == ObjectAnchor.Bottom;
                if (!t && !b) {
                    c2.Controls[i].Anchor |= ObjectAnchor.Top;
                    t = true;
                }

                if (!l && !r) {
                    c2.Controls[i].Anchor |= ObjectAnchor.Left;
                    l = true;
                }

                int x = l ? c2.Controls[i].Location.X : (c2.Size.X - c2.Controls[i].Distance.X - c2.Controls[i].Size.X),
                    y = t ? c2.Controls[i].Location.Y : (c2.Size.Y - c2.Controls[i].Distance.Y - c2.Controls[i].Size.Y),
                    h = b ? (c2.Size.Y - c2.Controls[i].Distance.Y - y) : c2.Controls[i].Size.Y,
                    w = r ? (c2.Size.X - c2.Controls[i].Distance.X - x) : c2.Controls[i].Size.X;

                c2.Controls[i].Size = new Vector2i(w, h);
                c2.Controls[i].Location = new Vector2i(x, y);
            }
        }

        // Anchoring Left, Top and Right marks the child to follow the flow's width.
        if (arg is not ILabel) {
            arg.Anchor = ObjectAnchor.Left | ObjectAnchor.Top | ObjectAnchor.Right;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Chooses how much to redraw by anchor. Left|Top|Bottom and Left|Top copy already drawn pixels
    /// from the front buffer, and any other anchor draws everything.
    /// </summary>
    public override void ResizeDraw(int x, int y, int sx, int sy, int sw, int sh) {
        if (this.Anchor == (ObjectAnchor.Left | ObjectAnchor.Top | ObjectAnchor.Bottom)) {
            if (OldHeight == Size.Y) {
                if (!UpdateScissorBox(ref x, ref y, ref sx, ref sy, ref sw, ref sh, 0, 0, 0, 0, true)) {
                    return;
                }

                Window.CopyFromFrontToBack(x, y, Size.X, Size.Y, x, y);
            } else if (OldHeight < Size.Y) {
                if (Visible && Location.X > 0 - Size.X && Location.Y > 0 - Size.Y) {
                    if (!UpdateScissorBox(ref x, ref y, ref sx, ref sy, ref sw, ref sh, 0, 0, 0, 0, true)) {
                        return;
                    }

                    Window.CopyFromFrontToBack(x, y, OldWidth, OldHeight, x, y);
                    int rh = sh - OldHeight + 1;
                    if (rh <= 0) {
                        return;
                    }

                    // The scissor is narrowed to the strip so that DrawBase paints only there,
                    // then restored to the full box before the children draw.
                    GL.Scissor(sx, Window.CS.Y - sy - sh, sw, rh);
                    DrawBase();
                    GL.Scissor(sx, Window.CS.Y - sy - sh, sw, sh);

                    for (int i = 0; i < Controls.Length; i++) {
                        if (!Controls[i].Loaded) {
                            BlockDraw = true;
                            Controls[i].LoadToParent(this, Window);
                            ForceScrollUpdate();
                            BlockDraw = false;
                        }

                        if (Controls[i].Location.X < Size.X && Controls[i].Location.Y < Size.Y && Controls[i].Location.X + Controls[i].Size.X >= OldWidth && Controls[i].Location.Y + Controls[i].Size.Y >= OldHeight) {
                            if (Controls[i] is IParent c) {
                                c.ResizeDraw(x, y, sx, sy, sw, sh);
                                // A nested parent's ResizeDraw may change the scissor box, so the
                                // box is reset before the next child.
                                GL.Scissor(sx, Window.CS.Y - sy - sh, sw, sh);
                            } else {
                                Controls[i].Draw(x, y, sx, sy, sw, sh);
                            }
                        }
                    }
                }
            } else {
                if (!UpdateScissorBox(ref x, ref y, ref sx, ref sy, ref sw, ref sh, 0, 0, 0, 0, true)) {
                    return;
                }

                Window.CopyFromFrontToBack(x, y, Size.X, Size.Y, x, y);
            }
        } else if (this.Anchor == (ObjectAnchor.Left | ObjectAnchor.Top)) {
            if (!UpdateScissorBox(ref x, ref y, ref sx, ref sy, ref sw, ref sh, 0, 0, 0, 0, true)) {
                return;
            }

            Window.CopyFromFrontToBack(x, y, Size.X, Size.Y, x, y);
        } else {
            Draw(x, y, sx, sy, sw, sh);
        }
    }

    /// <summary>
    /// Every child is given the new width while keeping its height, with drawing blocked while they
    /// resize.
    /// </summary>
    public override void SetSize(int w, int h) {
        BlockDraw = true;
        base.SetSize(w, h);
        for (int i = 0; i < Controls.Length; i++) {
            Controls[i].SetSize(w, Controls[i].Size.Y);
        }

        if (Parent != null) {
            Parent.TryDraw();
        }

        BlockDraw = false;
    }

    public override Vector2i Size {
        get => base.Size;
        set => SetSize(value.X, value.Y);
    }

    public Vector2 MousePosition => Window.MousePosition;

    /// <summary>
    /// Subscribes to the window's wheel events; Clean removes the handler.
    /// </summary>
    public override void LoadToParent(IParent Parent, IWindow Window) {
        base.LoadToParent(Parent, Window);
        Window.MouseWheel += WindowOnMouseWheel;
    }

    public override void Clean() {
        if (Window != null) {
            Window.MouseWheel -= WindowOnMouseWheel;
        }

        base.Clean();
    }

    /// <summary>
    /// Wheel input is ignored unless the mouse is inside. Inside, it only adds to dist and starts
    /// the timer if it is stopped, leaving the scroll itself to TOnElapsed.
    /// </summary>
    private void WindowOnMouseWheel(MouseWheelEventArgs obj) {
        try {
            if (!MouseInside) {
                return;
            }

            dist += (int)(obj.OffsetY * HScrollPixels);
            if (!t.Enabled) {
                t.Start();
            }
        } catch (Exception e) {
            Console.WriteLine(e);
        }
    }

    private uint ScrollValueBackEnd { get; set; } = 0;
    /// <summary>
    /// Raised with true, the old value and the requested value on every ScrollValue assignment. It
    /// fires before the value is checked, so handlers also see requests that are then dropped.
    /// </summary>
    public event Func<bool, uint, uint, Task>? FlowUpdate;

    /// <summary>
    /// Assignments are dropped while the flow is not loaded, when the value is above
    /// MaxScrollValue, or when it equals the current value. Otherwise every child moves up by the
    /// difference. The unsigned difference cast to int gives the signed shift: going from 40 to 10
    /// gives -30, so the children move down 30.
    /// </summary>
    public uint ScrollValue {
        get => ScrollValueBackEnd;
        set {
            FlowUpdate?.Invoke(true, ScrollValueBackEnd, value);
            if (!Loaded || value > MaxScrollValue || value == ScrollValueBackEnd) {
                dist = 0;
                return;
            }

            BlockDraw = true;
            Vector2i v = new Vector2i(0, (int)(value - ScrollValueBackEnd));
            for (int i = 0; i < Controls.Length; i++) {
                IRenderObject ctrl = Controls[i];
                ctrl.Location -= v;
            }

            BlockDraw = false;
            Parent?.TryDraw();
            dist = 0;
            ScrollValueBackEnd = value;
        }
    }

    /// <summary>
    /// The scroll offset at which the end of the content meets the bottom edge. For example,
    /// ScrollSum 55 in a height of 40 gives 15, and the result is 0 when everything fits.
    /// </summary>
    public uint MaxScrollValue {
        get {
            if (ScrollSum > Size.Y) {
                return ScrollSum - (uint)Size.Y;
            }

            return 0;
        }
    }

    private uint ss = 0;

    public uint ScrollSum {
        get => ss;
        private set => ss = value;
    }

    private bool scrollInProgress = false;

    /// <summary>
    /// System.Timers.Timer raises Elapsed on a pool thread, so the new value is applied through
    /// Window.Invoke. dist is subtracted because positive wheel offsets move toward the top:
    /// ScrollValue 100 with dist 30 gives 70. When no distance is pending, the timer stops until
    /// the next wheel event.
    /// </summary>
    private void TOnElapsed(object? sender, ElapsedEventArgs e) {
        try {
            if (!scrollInProgress && dist != 0) {
                scrollInProgress = true;
                // A uint minus an int is computed as long, so a result below zero can be caught
                // and clamped to 0 before the upper clamp to MaxScrollValue.
                long n = ScrollValue - dist;
                if (n < 0) {
                    n = 0;
                }

                if (n > MaxScrollValue) {
                    n = MaxScrollValue;
                }

                Window.Invoke(() => { ScrollValue = (uint)n; });
                scrollInProgress = false;
            } else {
                scrollInProgress = false;
                t.Stop();
            }
        } catch (Exception exception) {
            Console.WriteLine(exception);
        }
    }
}
