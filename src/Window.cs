/*
 * Hosts a tree of controls in a native OpenTK window: it lays them out by anchor, draws them into
 * the back buffer, and routes hover, focus, key, text and file-drop input to them. The constructor
 * makes the context current, loads the per-context shaders and hooks the input events. StartRender
 * draws a first frame, then loops on the calling thread, polling events, pumping child windows and
 * running queued Invoke actions. A resize flows from OnResize or SetWindowSize through
 * ParentResize to ForceUpdate. ForceUpdate repositions the controls, draws and swaps a frame, then
 * runs CheckParent to mark covered controls not visible. BlockDraw makes TryDraw skip while layout
 * or control loading is under way.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects;
using GraphicsManager.Objects.Core;
using GraphicsManager.Structs;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Common.Input;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;
using static GraphicsManager.Structs.Character;
using static OpenTK.Graphics.OpenGL4.GL;


namespace GraphicsManager
{
    public class Window : NativeWindow, IWindow, IParent
    {
        private TitleBar _tb;
        public TextureManager TextureManager { get; private set; }
        public TitleBar CustomeTitleBar
        {
            get => _tb;
            set
            {
                _tb = value;
            }
        }
        public bool ShowMissingChar { get; set; } = false;

        private WindowState last;
        private bool fs;
        private Vector2i os;
        private Vector2i loc;
        /// <summary>
        /// When set, F11 makes the window borderless and sizes it to the first monitor's client
        /// area, instead of switching WindowState to Fullscreen.
        /// </summary>
        public bool CustomF11;

        /// <summary>
        /// CheckParent treats a Rectangle as opaque, and so able to hide controls behind it, only
        /// when its background alpha is above this value.
        /// </summary>
        public const float alpha = 0.99607843f;


        /// <summary>
        /// StartRender pumps events for these child windows on each pass of its loop; they are not
        /// drawn from here.
        /// </summary>
        public List<Window> Windows = new List<Window>();


        /// <summary>
        /// Places the window in the middle of the client area of monitor index mon, clamping only
        /// the top and left edges. Example: an area from 0 to 1920 and a width of 800 give x = (0 +
        /// 1920 - 800) / 2 = 560. A window wider than the area gets a negative x, which is clamped
        /// to 0, so it is pinned to the left edge.
        /// </summary>
        public void CenterWindow(int mon)
        {

            var monitor =OpenTK.Windowing.Desktop.Monitors.GetMonitors()[mon];

            var screenBounds = monitor.ClientArea;

            // Get the dimensions of the window.
            var windowWidth = Size.X;
            var windowHeight = Size.Y;

            // Calculate the center position.
            var x = (screenBounds.Min.X + screenBounds.Max.X - windowWidth) / 2;
            var y = (screenBounds.Min.Y + screenBounds.Max.Y - windowHeight) / 2;

            // Ensure the window is not out of bounds.
            if (x < screenBounds.Min.X)
            {
                x = screenBounds.Min.X;
            }

            if (y < screenBounds.Min.Y)
            {
                y = screenBounds.Min.Y;
            }

            // Set the center position.
            ClientRectangle = new Box2i(x, y, x + windowWidth, y + windowHeight);
        }





        // propertys

        public IRenderObject focused { get; set; } = null;
        public IParent Parent { get; } = null;




        IGLFWGraphicsContext IWindow.Context => Context;

        /// <summary>
        /// These explicit interface events forward add and remove to the matching NativeWindow
        /// events, so IWindow subscribers get the same callbacks.
        /// </summary>
        event System.Action<MouseButtonEventArgs> IWindow.MouseDown
        {
            add { this.MouseDown += value; }
            remove { this.MouseDown -= value; }
        }

        event System.Action<FileDropEventArgs> IWindow.FileDrop
        {
            add { this.FileDrop += value; }
            remove { this.FileDrop -= value; }
        }


        event System.Action<MouseWheelEventArgs> IWindow.MouseWheel
        {
            add { this.MouseWheel += value; }
            remove { this.MouseWheel -= value; }
        }

        event System.Action<MouseButtonEventArgs> IWindow.MouseUp
        {
            add { this.MouseUp += value; }
            remove { this.MouseUp -= value; }
        }

        event System.Action<MouseMoveEventArgs> IWindow.MouseMove
        {
            add { this.MouseMove += value; }
            remove { this.MouseMove -= value; }
        }

        event System.Action<KeyboardKeyEventArgs> IWindow.KeyDown
        {
            add { this.KeyDown += value; }
            remove { this.KeyDown -= value; }
        }

        event System.Action<TextInputEventArgs> IWindow.TextInput
        {
            add { this.TextInput += value; }
            remove { this.TextInput -= value; }
        }
        public MouseCursor HoverMouse { get; set; } = MouseCursor.Default;
        public Vector2i Position { get; } = new Vector2i(0);

        public Vector2 LocationAsFloat { get; } = new Vector2(0, 0);
        Vector2i IWindow.Location { get => Location; set => Location = value; }

        Vector2i IParent.Size => Size;
        public bool LogFrames { get; set; } = true;
        public Color4 BackgroundColor { get; set; } = new Color4(0, 0, 0, 255);
        public ControlList Controls { get; } = new ControlList();
        /// <summary>
        /// Current client size in pixels. Layout, scissor, clearing and the culling of off-screen
        /// controls all read it. It is set by OnResize and SetWindowSize.
        /// </summary>
        public Vector2i CS { get; set; } = new Vector2i(0, 0);

        string IWindow.ClipboardString { get => ClipboardString; set => ClipboardString = value; }

        string IWindow.Title { get => Title; set => Title = value; }

        Vector2 IWindow.MousePosition { get => MousePosition; set => MousePosition = value; }

        public bool IgnoreVisForChildren { get; set; }

        /// <summary>
        /// Returns p unchanged for both axes, so window coordinates are already pixel values.
        /// </summary>
        public float IntToWindow(float p, bool Y = false)
        {
            return p;
        }

        /// <summary>
        /// Set by ForceUpdate after a layout pass. DrawFrame clears it after drawing one extra
        /// frame into the back buffer.
        /// </summary>
        public bool LastFrameIsResize { get; private set; }

        /// <summary>
        /// Re-lays out each loaded top-level control against CS by its anchors, then draws and
        /// swaps a frame and recomputes occlusion. BlockDraw stays true for the whole pass so
        /// TryDraw calls made meanwhile are dropped. Controls not yet loaded are skipped; they are
        /// placed when the draw loop loads them.
        /// </summary>
        public virtual void ForceUpdate(bool resize = false)
        {
            BlockDraw = true;
            for (int c = 0; c < Controls.Length; c++)
            {
                if (Controls[c].Loaded)
                {
                    bool t = (Controls[c].Anchor & ObjectAnchor.Top) == ObjectAnchor.Top;
                    bool l = (Controls[c].Anchor & ObjectAnchor.Left) == ObjectAnchor.Left;
                    bool r = (Controls[c].Anchor & ObjectAnchor.Right) == ObjectAnchor.Right;
                    bool b = (Controls[c].Anchor & ObjectAnchor.Bottom) == ObjectAnchor.Bottom;

                    // A control with no vertical anchor gets Top, and one with no horizontal
                    // anchor gets Left. The flag is stored on the control, so it stays anchored
                    // that way on later passes.
                    if (!t && !b)
                    {
                        Controls[c].Anchor |= ObjectAnchor.Top;
                        t = true;
                    }
                    if (!l && !r)
                    {
                        Controls[c].Anchor |= ObjectAnchor.Left;
                        l = true;
                    }


                    int x, y, sx, sy;

                    bool updateDistance = false;
                    bool sizeupdate = false;


                    // Keeps the width and moves the control by half the change in free space.
                    // Example: with CS.X 1000, Location.X 100, Size.X 200 and Distance.X 700, a
                    // resize to 1200 gives x = 100 + (1200 - 700 - 200 - 100) / 2 = 200. Each side
                    // gap grows by 100, and the distance is refreshed afterward.
                    if ((Controls[c].Anchor & ObjectAnchor.PreventWidthChange) == ObjectAnchor.PreventWidthChange)
                    {
                        updateDistance = true;

                        x = Controls[c].Location.X + (((CS.X - Controls[c].Distance.X) - Controls[c].Size.X) - Controls[c].Location.X) / 2;
                        sx = Controls[c].Size.X;
                    }
                    else
                    {
                        // Left-anchored controls keep their x, and others hold their right gap.
                        // Right anchoring stretches the width to keep that gap. Example:
                        // Left|Right, Location.X 10, Distance.X 10, CS.X 500 gives sx = 500 - 10 -
                        // 10 = 480.
                        sizeupdate = true;
                        x = l ? Controls[c].Location.X : CS.X - Controls[c].Distance.X - Controls[c].Size.X;
                        sx = r ? CS.X - Controls[c].Distance.X - x : Controls[c].Size.X;
                    }


                    // Same rules on the vertical axis, using Top and Bottom, the Y distance and
                    // PreventHeightChange.
                    if ((Controls[c].Anchor & ObjectAnchor.PreventHeightChange) == ObjectAnchor.PreventHeightChange)
                    {

                        y = Controls[c].Location.Y + (((CS.Y - Controls[c].Distance.Y) - Controls[c].Size.Y) - Controls[c].Location.Y) / 2;
                        sy = Controls[c].Size.Y;
                    }
                    else
                    {
                        y = t ? Controls[c].Location.Y : CS.Y - Controls[c].Distance.Y - Controls[c].Size.Y;
                        sy = b ? CS.Y - Controls[c].Distance.Y - y : Controls[c].Size.Y;
                    }
                    // Flags a size change so nested parents below re-lay out their own children.
                    if (Controls[c].Size.X != sx || Controls[c].Size.Y != sy)
                    {
                        sizeupdate = true;
                    }
                    Controls[c].SetSize(sx, sy);
                    Controls[c].SetLocation(x, y);

                    // The stored right/bottom distances are recomputed from the new location, so
                    // the next pass centers from the new gaps.
                    if (updateDistance)
                        Controls[c].ForceDistanceUpdate(this);

                    // A container whose size changed lays out its own children through its
                    // ParentResize.
                    if (Controls[c] is IParent p && sizeupdate)
                        p.ParentResize();
                }
            }
            // ParentResize always passes true, which draws with the resize variant that calls
            // ResizeDraw on container controls.
            if (resize)
                ResizeFrameP1();
            else
                FrameP1();
            // Occlusion is recomputed after drawing, from the positions just set.
            CheckParent(this);
            LastFrameIsResize = true;

            BlockDraw = false;
        }

        public Matrix4 WindowSizeMatrix { get; set; }



        /// <summary>
        /// Copies the whole client area from the front buffer to the back buffer.
        /// </summary>
        public void CopyFromFrontToBack()
        {
            CopyFromFrontToBack(0, 0, CS.X, CS.Y, 0, 0);
        }

        /// <summary>
        /// Blits a width × height color region at (x, y) in the front buffer to (NewX, NewY) in the
        /// back buffer, with coordinates given from the top-left.
        /// </summary>
        public virtual void CopyFromFrontToBack(int x, int y, int width, int height, int NewX, int NewY)
        {
            // GL measures rows from the bottom, so y is flipped. Example: CS.Y 600, y 50 and
            // height 100 give source rows 450 to 550.
            int srcY0 = CS.Y - y - height;
            int srcX1 = x + width;
            int srcY1 = CS.Y - y;

            int dstY0 = CS.Y - NewY - height;
            int dstX1 = NewX + width;
            int dstY1 = dstY0 + height;

            GL.ReadBuffer(ReadBufferMode.Front);
            GL.DrawBuffer(DrawBufferMode.Back);

            GL.BlitFramebuffer(x, srcY0, srcX1, srcY1, NewX, dstY0, dstX1, dstY1, ClearBufferMask.ColorBufferBit, BlitFramebufferFilter.Nearest);
        }

        public virtual void ResizeDraw(int x, int y, int sx, int sy, int sw, int sh)
        {

        }




        public int Frame { get; protected set; } = 0;



        public void ReportSizeUpdate(IRenderObject Control)
        {
        }


        /// <summary>
        /// Marks controls in p that lie wholly inside c as not visible. c is assumed drawn after
        /// them, because they sit at index xx and below. di is the offset that converts p's child
        /// coordinates into c's coordinate space.
        /// </summary>
        public virtual void CheckParent(IParent p, IRenderObject c, int xx, Vector2i di)
        {
            // Nothing is hidden when p ignores visibility, has fewer than two controls, xx is out
            // of range, or c itself is not visible.
            if (p.IgnoreVisForChildren || p.Controls.Length <= 1 || xx >= p.Controls.Length || !c.Visible)
                return;
            // Labels, and rectangles whose background alpha is at or below the threshold, are
            // treated as see-through, so they hide nothing.
            if (c is ILabel)
                return;
            if (c is Rectangle rc)
            {
                if (rc.BackgroundColor.A <= alpha)
                    return;

            }
            // Walks from the control just below c down to index 0, which is back-to-front in
            // reverse draw order.
            for (int b = xx; b >= 0; b--)
            {
                // A control is hidden if it is already invisible or its rectangle (offset by di)
                // fits within c's on both axes. Otherwise, if it is a container, its own children
                // are tested with the offset grown by its location, because a child can be covered
                // even when its parent is not.
                if (!p.Controls[b].IsVisible ||
                    (((p.Controls[b].Location.X + di.X) >= c.Location.X) &&
                    ((p.Controls[b].Location.X + p.Controls[b].Size.X + di.X - c.Size.X) <= c.Location.X) &&
                    ((p.Controls[b].Location.Y + di.Y) >= c.Location.Y) &&
                    ((p.Controls[b].Location.Y + p.Controls[b].Size.Y + di.Y - c.Size.Y) <= c.Location.Y)))
                    p.Controls[b].NotifiNotVisible();
                else if (p.Controls[b] is IParent pp)
                    CheckParent(pp, c, pp.Controls.Length - 1, di + p.Controls[b].Location);
            }
        }

        /// <summary>
        /// Tests each control, from the last drawn down to the first, against those drawn before
        /// it, then recurses into containers so siblings inside them are checked the same way.
        /// </summary>
        public virtual void CheckParent(IParent p)
        {
            for (int i = p.Controls.Length - 1; i >= 0; i--)
            {
                CheckParent(p, p.Controls[i], i - 1, new Vector2i());
                if (p.Controls[i] is IParent pp)
                    CheckParent(pp);
            }
        }

        /// <summary>
        /// The context must be current before the shaders load and the GL state is set, because
        /// both act on the current context.
        /// </summary>
        public Window(NativeWindowSettings nativeWindowSettings) : base(nativeWindowSettings)
        {
            TextureManager = TextureManager.GetTextureManager(Context, this);
            Context.MakeCurrent();
            LoadShaders(Context);
            last = WindowState;
            // The orthographic projection maps pixel coordinates with y growing downward: top is 0
            // and bottom is Size.Y.
            WindowSizeMatrix = Matrix4.CreateOrthographicOffCenter(0, Size.X, Size.Y, 0, 1, -1);
            KeyDown += OnKeyDownEvent;
            TextInput += OnTextInputEvent;
            FileDrop += OnFileDrop;
            // Scissor testing is left enabled for good; the draw loops reset the scissor rectangle
            // to the full client area each frame.
            GL.Enable(EnableCap.Blend);
            GL.Enable(EnableCap.ScissorTest);


        }

        /// <summary>
        /// Fills the static per-context caches for shaders and glyphs. Each entry is created only
        /// when that context lacks it, so windows that share a context reuse one set, and repeated
        /// calls do nothing.
        /// </summary>
        internal static void LoadShaders(IGLFWGraphicsContext Context)
        {
            if (!Texture.TextureShader.ContainsKey(Context))
                Texture.TextureShader.Add(Context, new Shader("RectangleTexture", true, null, true) { CanBlend = true });
            if (!Rectangle.DefaultShader.ContainsKey(Context))
                Rectangle.DefaultShader.Add(Context, new Shader("Rectangle", true, null, false));
            if (!Rectangle.DefaultAlphaShader.ContainsKey(Context))
                Rectangle.DefaultAlphaShader.Add(Context, new Shader("AlphaChannel", true, null, true) { CanBlend = true });
            if (!Rectangle.DefaultAlphaTextureShader.ContainsKey(Context))
            {
                Rectangle.DefaultAlphaTextureShader.Add(Context, new Shader("AlphaChannelTexture", true, null, true) { CanBlend = true });
                // The shader is bound before its integer uniforms are set to 0 and 1, since SetInt
                // acts on the program in use.
                Rectangle.DefaultAlphaTextureShader[Context].Use();
                Rectangle.DefaultAlphaTextureShader[Context].SetInt("bob", 0);
                Rectangle.DefaultAlphaTextureShader[Context].SetInt("smith", 1);
            }
            if (!Label.DefaultTextShader.ContainsKey(Context))
            {
                Label.DefaultTextShader.Add(Context, new Shader("Label", true, null, false) { CanBlend = true });
                Label.DefaultTextShader[Context].Use();
                Label.DefaultTextShader[Context].SetInt("u_texture", Label.DefaultTextShader[Context].GetUniformLocation("u_texture"));
            }
            // Starts an empty glyph table for this context; Character entries are added to it per
            // font and code point.
            if (!LabelBase._characters.ContainsKey(Context))
            {
                LabelBase._characters.Add(Context, new Dictionary<FontInteraction, Dictionary<uint, Character>>());
            }
        }

        public Window() : this(new NativeWindowSettings())
        {
        }

        public bool UseSubFrames { get; set; } = false;
        public bool UseLiveView { get; set; } = false;
        public ContextMenu ActiveMenu { get; set; }



        /// <summary>
        /// Dropped file names go to the control under the mouse. With none hovered they are
        /// discarded. HoveringControl is only updated once StartRender subscribes the hover
        /// handler.
        /// </summary>
        private void OnFileDrop(FileDropEventArgs obj)
        {
            if (HoveringControl != null)
            {
                HoveringControl.SendFilesEvent(obj.FileNames);
            }
        }

        /// <summary>
        /// Typed text goes to the focused control as a string; with no focus it is ignored.
        /// </summary>
        private void OnTextInputEvent(TextInputEventArgs obj)
        {


            if (focused != null)
            {
                focused.SendClipEvent(obj.AsString);
            }

        }



        /// <summary>
        /// The focused control sees every key, F11 included, before the window acts. F11 then
        /// toggles fullscreen unless the border is fixed.
        /// </summary>
        private unsafe void OnKeyDownEvent(KeyboardKeyEventArgs obj)
        {
            if (focused != null)
            {
                focused.SendKeyEvent(obj);
            }
            if (obj.Key != Keys.F11 || WindowBorder == WindowBorder.Fixed)
                return;
            // Custom mode fakes fullscreen with a borderless window, so the prior location and
            // size are saved for the restore branch.
            if (CustomF11)
            {
                GLFW.WindowHint(WindowHintBool.AutoIconify, true);
                if (WindowState != WindowState.Normal)
                    last = WindowState;
                if (!fs)
                {
                    loc = Location;
                    os = Size;
                    WindowBorder = WindowBorder.Hidden;
                    ClientRectangle = Monitors.GetMonitors()[0].ClientArea;


                    fs = true;
                }
                else
                {
                    // Restores the border and the normal state first, so the saved size and
                    // location are applied to a normal window.
                    WindowBorder = WindowBorder.Resizable;
                    GLFW.RestoreWindow(WindowPtr);
                    Size = os;
                    Location = loc;
                    fs = false;
                }
                return;

            }
            else
            {
                // fs records the current toggle state for both modes, so the next F11 press
                // reverses it.
                if (!fs)
                {
                    WindowState = WindowState.Fullscreen;
                    fs = true;
                }
                else
                {
                    WindowState = WindowState.Normal;
                    fs = false;
                }
            }
        }


        /// <summary>
        /// Applies a size from code: it updates the projection, viewport and CS, resizes the native
        /// client area, then re-lays out and redraws through ParentResize.
        /// </summary>
        public void SetWindowSize(Vector2i s)
        {
            WindowSizeMatrix = Matrix4.CreateOrthographicOffCenter(0, s.X, s.Y, 0, 1, -1);
            GL.Viewport(0, 0, s.X, s.Y);
            CS = s;
            ClientSize = CS;
            ParentResize();
        }

        /// <summary>
        /// Same steps as SetWindowSize but driven by the native resize event, so ClientSize is not
        /// set again.
        /// </summary>
        protected override void OnResize(ResizeEventArgs e)
        {
            base.OnResize(e);

            WindowSizeMatrix = Matrix4.CreateOrthographicOffCenter(0, e.Width, e.Height, 0, 1, -1);
            GL.Viewport(0, 0, e.Width, e.Height);
            CS = e.Size;
            ParentResize();
        }



        /// <summary>
        /// Runs only when closing was not cancelled. It unbinds the buffer, vertex array and
        /// program with this context current, then lets each top-level control clean up.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel)
                return;
            Context.MakeCurrent();
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindVertexArray(0);
            GL.UseProgram(0);
            for (int c = 0; c < Controls.Length; c++)
            {
                Controls[c].Clean();
            }
        }
        public Rendertype Rendertype { get; set; } = Rendertype.ControlUpdates;
        public bool CanControleUpdate { get; private set; } = true;
        public event System.Func<Window, System.Threading.Tasks.Task> WindowLoaded;
        public int FPS { get; set; } = 0;

        /// <summary>
        /// Pumps this window's events; StartRender calls it for each child window in Windows.
        /// </summary>
        public void ProcessEvent()
        {
            ProcessEvents(0.01);
        }

        /// <summary>
        /// Do not use, this will block your main thread preventing drawing from the main loop
        /// </summary>
        public virtual void StartRender()
        {
            // The calling thread becomes the render thread. Its id is stored so InvokeRequired can
            // compare against it, and the hover handler is attached only here.
            Context.MakeCurrent();
            initthread = Thread.CurrentThread.ManagedThreadId;
            MouseMove += WhenMouseMove;
            GLFW.PollEvents();
            DrawFrame();

            // The Task returned by handlers is not awaited; the loop starts right after the
            // handlers return.
            WindowLoaded?.Invoke(this);
            // The loop itself never draws. Frames come from resize handling, TryDraw and actions
            // queued with Invoke.
            while (Exists && IsVisible && !IsExiting)
            {
                GLFW.PollEvents();
                if (Windows.Any())
                    foreach (var window in Windows)
                        window.ProcessEvent();
                // The count is read before draining, so actions enqueued while the batch runs wait
                // for the next pass.
                if(invokes.Any())
                    for (int i = 0, count = invokes.Count; i < count; i++)
                    {
                        invokes.TryDequeue(out System.Action a);
                        a.Invoke();
                    }
                // An 8 ms pause between passes bounds how often events and queued actions are
                // processed.
                Thread.Sleep(8);
            }
        }

        public IRenderObject HoveringControl { get; set; }
        public SubHitBox HoveringHitBox { get; set; }

        /// <summary>
        /// Finds the topmost hovered control and sub hit box, then flips MouseInside on the old and
        /// new ones. The cursor is set from whichever changed.
        /// </summary>
        protected virtual void HoverCheck(MouseMoveEventArgs obj)
        {
            IRenderObject newHover = null;
            SubHitBox cbhb = null;
            // Controls are visited from last to first, so a control drawn later wins over the ones
            // beneath it.
            for (int i = Controls.Length - 1; i >= 0; i--)
            {
                newHover = GetBest(Controls._internal[i], obj, ref cbhb, CurrentBest: newHover);
            }
            // MouseInside is changed only when the hovered control changes, so a control keeps its
            // flag while the mouse moves within it.
            if (newHover != HoveringControl)
            {
                var oldHover = HoveringControl;

                HoveringControl = newHover;

                if (newHover != null)
                {
                    newHover.MouseInside = true;
                    Cursor = newHover.HoverMouse;
                }
                else
                {
                    Cursor = HoverMouse;
                }

                if (oldHover != null)
                {
                    oldHover.MouseInside = false;
                }
            }

            // The sub hit box is tracked apart from the control; its cursor overrides the
            // control's when it changes.
            if (cbhb != HoveringHitBox)
            {
                var oldCB = HoveringHitBox;
                HoveringHitBox = cbhb;

                if (cbhb != null)
                {
                    cbhb.MouseInside = true;
                    Cursor = cbhb.HoverMouse;
                }
                else
                {
                    Cursor = HoverMouse;
                }

                if (oldCB != null)
                {
                    oldCB.MouseInside = false;
                }

            }

        }

        private void WhenMouseMove(MouseMoveEventArgs obj)
        {
            HoverCheck(obj);
        }

        /// <summary>
        /// Returns the hovered control found so far in a topmost-first walk. add_x and addy add up
        /// the ancestors' locations, because child locations are relative to their parent. The
        /// first control to claim the hover keeps it, and later, lower controls can only set
        /// AllowHoverFromBehind flags.
        /// </summary>
        private static IRenderObject GetBest(IRenderObject render, MouseMoveEventArgs obj, ref SubHitBox cbhb, int add_x = 0, int addy = 0, IRenderObject CurrentBest = null)
        {
            // Edges count as inside. A control that is missed, hidden or ignoring hover has the
            // hover flags on it and its subtree cleared, and the current best is returned
            // unchanged.
            if (!render.Visible || render.IgnoreHover || (render.Location.X + add_x) > obj.X || (render.Location.Y + addy) > obj.Y || (render.Location.X + render.Size.X + add_x) < obj.X || (render.Location.Y + render.Size.Y + addy) < obj.Y)
            {
                ClearHoverFromBehind(render);
                return CurrentBest;
            }
            // Controls that allow hover from behind are flagged even when something above them
            // wins.
            if (render.AllowHoverFromBehind)
                render.MouseInside = true;
            // Children are checked before their parent claims the hover, so a hit child wins over
            // its container.
            if(render is IParent p)
                for (int i = p.Controls.Length - 1; i >= 0; i--)
                {
                    CurrentBest = GetBest(p.Controls._internal[i], obj, ref cbhb, add_x + render.Location.X, addy + render.Location.Y, CurrentBest);
                }

            // Claiming the hover drops any hit box found for an earlier candidate.
            if (CurrentBest == null)
            {
                cbhb = null;
                CurrentBest = render;
            }


            // Only the winning control's own hit boxes are tested. When several contain the point,
            // the last one in the list wins.
            if (render == CurrentBest && CurrentBest.SubHitBoxes.Count > 0)
            {
                foreach (var box in CurrentBest.SubHitBoxes)
                {
                    if (!((render.Location.X + box.Location.X + add_x) > obj.X || (render.Location.Y + box.Location.Y + addy) > obj.Y || (render.Location.X + box.Location.X + box.Size.X + add_x) < obj.X || (render.Location.Y + box.Location.Y + box.Size.Y + addy) < obj.Y))
                        cbhb = box;
                }


            }
            return CurrentBest;
        }


        /// <summary>
        /// Walks the subtree depth-first and clears MouseInside, on the control and its hit boxes,
        /// wherever AllowHoverFromBehind is set.
        /// </summary>
        internal static void ClearHoverFromBehind(IRenderObject ChainObject)
        {
            if (ChainObject is IParent p)
                for (int i = 0; i < p.Controls.Length; i++)
                {
                    ClearHoverFromBehind(p.Controls._internal[i]);
                }
            if (ChainObject.AllowHoverFromBehind)
            {
                ChainObject.MouseInside = false;
                if (ChainObject.SubHitBoxes.Count > 0)
                    foreach (var box in ChainObject.SubHitBoxes)
                    {
                        box.MouseInside = false;
                    }
            }
        }

        /// <summary>
        /// Runs StartRender on a new thread, which then becomes the render thread and makes the
        /// context current there.
        /// </summary>
        public void StartRenderAsync()
        {
            Thread RenderThread = new Thread((_) =>
            {
                StartRender();
            });
            RenderThread.Start();
        }

        /// <summary>
        /// Set during ForceUpdate and while a control loads; TryDraw returns at once while it is
        /// true.
        /// </summary>
        public bool BlockDraw { get; set; } = false;

        public int LastX { get; } = 0;
        public int LastY { get; } = 0;
        public int LastSX { get; } = 0;
        public int LastSY { get; } = 0;
        public int LastSW { get; set; } = 0;
        public int LastSH { get; set; } = 0;
        private int sf = 0;
        /// <summary>
        /// Each read increments the counter before returning it. After FrameP1 resets it to 0,
        /// successive reads return 1, 2, 3 and so on.
        /// </summary>
        public int SubFrameCount { get => ++sf; protected set => sf = value; }
        public int OldHeight { get; } = 0;
        public int OldWidth { get; } = 0;

        /// <summary>
        /// Draws and swaps a full frame unless a layout or load pass is in progress.
        /// </summary>
        public void TryDraw(int depth = 0)
        {
            if (BlockDraw)
                return;
            DrawFrame();
        }

        private int initthread;
        /// <summary>
        /// initthread is set when StartRender starts, so this compares the caller's thread with the
        /// render thread.
        /// </summary>
        public bool InvokeRequired => initthread != Thread.CurrentThread.ManagedThreadId;

        private ConcurrentQueue<System.Action> invokes = new ConcurrentQueue<System.Action>();

        /// <summary>
        /// Queues the action for the render loop, which runs it on its thread during a later pass.
        /// </summary>
        public void Invoke(System.Action A)
        {
            invokes.Enqueue(A);
        }

        /// <summary>
        /// Clears the back buffer to BackgroundColor, then draws each top-level control in list
        /// order, so later controls paint over earlier ones.
        /// </summary>
        public virtual void DrawNewFrameToBackBuffer()
        {
            GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
            // The same blend function is also set for draw buffer 0 through the indexed overload.
            GL.BlendFunc(0, BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.ClearColor(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B, BackgroundColor.A);

            LastSW = CS.X;
            LastSH = CS.Y;
            GL.Scissor(0, 0, CS.X, CS.Y);
            GL.Clear(ClearBufferMask.ColorBufferBit);

            for (int c = 0; c < Controls.Length; c++)
            {

                // Controls are loaded lazily at their first draw. BlockDraw keeps a draw from
                // being started while the load runs.
                if (!Controls[c].Loaded)
                {
                    IRenderObject objectToLoad = Controls[c];

                    BlockDraw = true;
                    objectToLoad.LoadToParent(this, this);
                    BlockDraw = false;
                }
                // Controls wholly outside the client area are skipped. Example: with CS.X 800, a
                // control at x 800 is skipped, and one at x -50 with width 40 also fails.
                if (Controls[c].Location.X >= CS.X || Controls[c].Location.Y >= CS.Y || (Controls[c].Location.X + Controls[c].Size.X) < 0 || (Controls[c].Location.Y + Controls[c].Size.Y) < 0)
                    continue;
                Controls[c].Draw(0, 0, 0, 0, CS.X, CS.Y);
                // The full-window scissor is restored after a container draws, so a clip region it
                // may set does not cut off the next sibling.
                if (Controls[c] is IParent)
                    GL.Scissor(0, 0, CS.X, CS.Y);
            }
        }



        /// <summary>
        /// Same as DrawNewFrameToBackBuffer, except containers are drawn through ResizeDraw; other
        /// controls use Draw.
        /// </summary>
        public virtual void DrawNewResizeFrameToBackBuffer()
        {
            GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
            GL.BlendFunc(0, BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.ClearColor(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B, BackgroundColor.A);

            LastSW = CS.X;
            LastSH = CS.Y;
            GL.Scissor(0, 0, CS.X, CS.Y);
            GL.Clear(ClearBufferMask.ColorBufferBit);


            for (int c = 0; c < Controls.Length; c++)
            {
                if (!Controls[c].Loaded)
                {

                    IRenderObject objectToLoad = Controls[c];

                    BlockDraw = true;
                    objectToLoad.LoadToParent(this, this);
                    BlockDraw = false;
                }
                if (Controls[c].Location.X >= CS.X || Controls[c].Location.Y >= CS.Y || (Controls[c].Location.X + Controls[c].Size.X) < 0 || (Controls[c].Location.Y + Controls[c].Size.Y) < 0)
                    continue;
                if (Controls[c] is IParent parentcontrol)
                {
                    parentcontrol.ResizeDraw(0, 0, 0, 0, CS.X, CS.Y);
                    GL.Scissor(0, 0, CS.X, CS.Y);
                }
                else
                    Controls[c].Draw(0, 0, 0, 0, CS.X, CS.Y);
            }
        }

        /// <summary>
        /// The window's resize response is a full layout pass drawn with the resize variant.
        /// </summary>
        public virtual void ParentResize()
        {
            ForceUpdate(true);
        }



        /// <summary>
        /// Each frame bumps Frame, resets the sub-frame counter, draws into the back buffer and
        /// swaps it to the front.
        /// </summary>
        public virtual void FrameP1()
        {
            Context.MakeCurrent();
            this.Frame++;
            if (LogFrames)
                Console.WriteLine($"Drawing Frame: {Frame}");
            this.SubFrameCount = 0;
            DrawNewFrameToBackBuffer();

            Context.SwapBuffers();
        }
        public virtual void ResizeFrameP1()
        {
            Context.MakeCurrent();
            this.Frame++;
            if (LogFrames)
                Console.WriteLine($"Drawing Frame: {Frame}");
            this.SubFrameCount = 0;
            DrawNewResizeFrameToBackBuffer();

            Context.SwapBuffers();
        }



        /// <summary>
        /// Presents a frame and recomputes occlusion. Right after a resize pass, a second full
        /// frame is drawn into the new back buffer without a swap, and the flag is then cleared.
        /// </summary>
        public virtual void DrawFrame()
        {
            FrameP1();
            if (LastFrameIsResize)
            {
                DrawNewFrameToBackBuffer();
                LastFrameIsResize = false;
            }
            CheckParent(this);
        }
    }
}
