/*
 * Draws an axis-aligned quad through OpenGL, optionally textured and, for textures, split into
 * extra vertices so the texture's edges keep their proportions while the middle stretches.
 * LoadToParent creates the vertex array, vertex buffer and element buffer and picks a shader;
 * UpdateOpenGLCords then turns the pixel location and size into window coordinates and hands a
 * vertex array to SetPoints, which uploads it. DrawSelf binds the textures and shader and issues
 * the draw. TryDraw chooses between redrawing the whole window, the parent, or only this control
 * as a scissored sub-frame. Clean and the finalizer delete the GL objects, and Clean must run
 * before the control can be loaded again.
 */
using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq;

namespace GraphicsManager.Objects.Core
{
    /// <summary>
    /// Without textures each vertex is two floats (x, y); with textures it is four (x, y, u, v),
    /// and vertex 0 is at (saf.X, laf.Y), 1 at (saf.X, saf.Y), 2 at (laf.X, saf.Y) and 3 at (laf.X,
    /// laf.Y).
    /// </summary>
    public class Rectangle : RenderObjectCore
    {

        /// <summary>
        /// Shaders are kept per GL context because GL objects belong to the context that made them;
        /// the indexer throws KeyNotFoundException if a window's context was never registered.
        /// </summary>
        public static readonly Dictionary<IGLFWGraphicsContext, Shader> DefaultShader = new ();
        public static readonly Dictionary<IGLFWGraphicsContext, Shader> DefaultAlphaShader = new();
        public static readonly Dictionary<IGLFWGraphicsContext, Shader> DefaultAlphaTextureShader = new();
        public List<Texture> Textures { get; set; } = [];
        /// <summary>
        /// When true, a shader whose CanBlend is set no longer forces TryDraw to redraw the parent;
        /// a translucent background still does.
        /// </summary>
        public bool BlendOverride = false;
        private TextureDisplay td;
        /// <summary>
        /// Adds every ancestor's Position to Location, e.g. Location (10,5) under a parent at
        /// (100,50) whose parent is at (0,20) gives (110,75); before loading it returns Location
        /// alone.
        /// </summary>
        public Vector2i GetWindowLocation()
        {
            if (!Loaded)
            {
                return Location;
            }
            Vector2i loc = Location;
            IParent p = Parent;
            for (; p != null; p = p.Parent)
            {
                loc += p.Position;
            }
            return loc;
        }

        /// <summary>
        /// Same sum as GetWindowLocation but stops at par, so par's own Position is not added; if
        /// par is not an ancestor, the whole chain is summed.
        /// </summary>
        public Vector2i GetParentLocation(IParent par)
        {
            if (!Loaded)
            {
                return Location;
            }
            Vector2i loc = Location;
            IParent p = Parent;
            for (; p != null && p != par; p = p.Parent)
            {
                loc += p.Position;
            }
            return loc;
        }

        private Color4 _BackgroundColor { get; set; } = new Color4(0, 0, 0, 255);
        /// <summary>
        /// Cleared by UpdateOpenGLCords while it calls SetPoints so the upload can skip the parent
        /// redraw; it is restored to true right after.
        /// </summary>
        private bool UpdateOnCALL = true;


        public Shader Shader { get; set; }
        /// <summary>
        /// Two triangles (0,1,3) and (1,2,3) covering the four corner vertices; the TextureDisplay
        /// setter replaces this list for modes with more vertices.
        /// </summary>
        public ushort[] Indexs { get; set; } = [0, 1, 3, 1, 2, 3];
        public int ElementBufferObject { get; private set; }
        public int BufferObject { get; private set; }
        public int ArrayObject { get; private set; }
        /// <summary>
        /// Used for both the vertex and the element buffer uploads.
        /// </summary>
        public BufferUsageHint Hint { get; set; } = BufferUsageHint.StaticDraw;
        public Rectangle(Texture? texture = null)
        {
            if (texture != null) Textures.Add(texture);
        }
        public virtual Color4 BackgroundColor
        {
            get { return _BackgroundColor; }
            // TryDraw returns early while Parent or Window is null, so setting the colour before
            // loading only stores it.
            set { _BackgroundColor = value; TryDraw(); }
            
        }
        public override void DrawSelf()
        {
            // The quad is skipped when its right or bottom edge is at or left of / above zero,
            // e.g. Size.X 50 with Location.X -40 draws, with -60 it does not.
            if (Visible && Loaded && Location.X > 0-Size.X && Location.Y > 0 - Size.Y)
            {
                IsVisible = true;
                // GL calls act on whichever context is current, so this window's context is made
                // current before binding anything.
                if (!Window.Context.IsCurrent)
                {
                    Window.Context.MakeCurrent();
                }
                if (Textures.Count > 0)
                {
                    foreach (Texture t in Textures)
                    {
                        t.Use();
                    }
                }
                Shader.Use();
                Shader.SetMatrix4(Shader.GetUniformLocation("windowMatrix"), this.Window.WindowSizeMatrix);
                // The colour uniform is set for untextured quads and for the default alpha shader;
                // the short-circuit means DefaultAlphaShader is only looked up when textures
                // exist.
                if (!Textures.Any() || Shader.Handle == DefaultAlphaShader[Window.Context].Handle)
                {
                    GL.Uniform4(Shader.GetUniformLocation("objColor"), BackgroundColor);
                }
                GL.BindVertexArray(ArrayObject);
                GL.DrawElements(PrimitiveType.Triangles, Indexs.Length, DrawElementsType.UnsignedShort, 0);
            }

        }
        public override void TryDraw()
        {
            TryDraw(0);
        }
        /// <summary>
        /// The scissor arguments are ignored; the scissor rectangle is set by the caller.
        /// </summary>
        public override void Draw(int x, int y, int sx, int sy, int sw, int sh)
        {
            DrawSelf();
        }
        /// <summary>
        /// Loaded is reset so LoadToParent's guard lets the control be loaded again, for example
        /// after TransferOwners.
        /// </summary>
        public override void Clean()
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DeleteBuffer(BufferObject);
            GL.DeleteBuffer(ElementBufferObject);
            GL.DeleteVertexArray(ArrayObject);
            if (Window != null) Window.MouseDown -= WindowOnMouseDown;
            Loaded = false;
        }
        public override void LoadToParent(IParent Parent, IWindow Window)
        {
            // A second call would subscribe the mouse handler twice and leak a new set of buffers.
            if (Loaded)
            {
                return;
            }
            this.Parent = Parent;
            this.Window = Window;    
            Window.MouseDown += WindowOnMouseDown;
            // An explicit shader is kept unless textures exist and it is not ForTexture, in which
            // case it is swapped for the texture shader below.
            if (this.Shader == null)
            {
                if (!Textures.Any())
                {
                    this.Shader = DefaultShader[Window.Context];
                }
                else
                {
                    this.Shader = Texture.TextureShader[Window.Context];
                }
            }

            BufferObject = GL.GenBuffer();
            ArrayObject = GL.GenVertexArray();
            if (Textures.Any() && !Shader.ForTexture)
            {
                Shader = Texture.TextureShader[Window.Context];
            }

            ElementBufferObject = GL.GenBuffer();
            // The element buffer is bound while the vertex array is bound so the array records it;
            // DrawSelf relies on that binding.
            GL.BindVertexArray(ArrayObject);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, ElementBufferObject);
            GL.BufferData(BufferTarget.ElementArrayBuffer, Indexs.Length* sizeof(ushort), Indexs, Hint);


            // Loaded is set before SetLocation because SetPoints uploads nothing until Loaded is
            // true.
            Loaded = true;
            SetLocation(loc_.X, loc_.Y);
            if (Distance.X == 0 && Distance.Y == 0)
            {
                ForceDistanceUpdate(Parent);
            }
            CallWindowLoaded();
        }
        /// <summary>
        /// With an existing parent the control is removed from its list, its GL objects are freed
        /// and it is re-pointed at w and p; without one, only p.Controls.Add runs and Window and
        /// Parent are left as they are.
        /// </summary>
        public void TransferOwners(IWindow w, IParent p)
        {
            if (Parent != null)
            {
                Parent.Controls._internal.Remove(this);
                Clean();
                this.Window = w;
                Parent = p;
            }
            p.Controls.Add(this);
        }
        /// <summary>
        /// A left click inside sends a click to every sub hit box under the mouse, and only when
        /// none is hit to this control itself.
        /// </summary>
        private void WindowOnMouseDown(MouseButtonEventArgs obj)
        {
            if (MouseInside && obj.Button == MouseButton.Left)
            {
                var s = true;
                foreach (var h in SubHitBoxes)
                    if (h.MouseInside)
                    {
                        h.SendClick();
                        s = false;
                    }
                if (s)
                    TrigerClick();
            }
            if (MouseInside && obj.Button == MouseButton.Right && ContextMenu != null && Window.HoveringControl == this)
                ContextMenu.ShowContext(Window);
            // Any button other than right hides an open context menu, including clicks outside
            // this control.
            if (obj.Button != MouseButton.Right && ContextMenu != null && ContextMenu.Visible)
                ContextMenu.HideContext(Window);
        }
        /// <summary>
        /// The finalizer runs on a thread with no GL context, so the deletes are queued onto the
        /// window with Invoke.
        /// </summary>
        ~Rectangle()
        {
            if (Loaded) Window.Invoke(() =>
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
                GL.DeleteBuffer(BufferObject);
                GL.DeleteBuffer(ElementBufferObject);
                GL.DeleteVertexArray(ArrayObject);
            });
        }
        /// <summary>
        /// Points must follow the layout of the current Indexs; the stride is 2 floats per vertex
        /// without textures and 4 with them, the position at offset 0 and the texture coordinate at
        /// offset 2 floats on the first texture's attribute location.
        /// </summary>
        protected virtual void SetPoints(float[] Points)
        {
            try
            {
                if (Loaded)
                {
                    GL.BindBuffer(BufferTarget.ArrayBuffer, BufferObject);
                    GL.BindVertexArray(ArrayObject);
                    int Incs = 2;
                    if (Textures.Any())
                    {
                        Incs = 4;
                        GL.EnableVertexAttribArray(Textures.First().Location);
                        GL.VertexAttribPointer(Textures.First().Location, 2, VertexAttribPointerType.Float, false, Incs * sizeof(float), 2 * sizeof(float));
                    }
                    GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, false, Incs * sizeof(float), 0);
                    GL.EnableVertexAttribArray(0);
                    GL.BindBuffer(BufferTarget.ArrayBuffer, BufferObject);
                    // The vertex array is rebound with the element buffer afterwards and the
                    // indices are uploaded again, because the TextureDisplay setter may have
                    // replaced Indexs before calling here.
                    GL.BufferData(BufferTarget.ArrayBuffer, Points.Length * sizeof(float), Points, Hint);
                    GL.BindVertexArray(ArrayObject);
                    GL.BindBuffer(BufferTarget.ElementArrayBuffer, ElementBufferObject);
                    GL.BufferData(BufferTarget.ElementArrayBuffer, Indexs.Length * sizeof(ushort), Indexs, Hint);
                    // The parent redraw is skipped while UpdateOnCALL is false, letting
                    // UpdateOpenGLCords upload without drawing unless its draw argument asks for
                    // it.
                    if (Window != null && Window.CanControleUpdate && Loaded && UpdateOnCALL) Parent.TryDraw(0);
                }
            } catch(AccessViolationException e)
            {
                Console.WriteLine(e.Message);
            }

        }
        /// <summary>
        /// Each check picks a cheaper or broader redraw: nothing while blocked or unattached, the
        /// parent when sub-frames are off, the whole window after a resize, and the parent (depth
        /// increased) when the quad is translucent or blends, since pixels behind it must be drawn
        /// first.
        /// </summary>
        public virtual void TryDraw(int deapth)
        {
            if (BlockDraw) return;
            if (Parent == null) return;
            if (Window == null) return;
            if (Window.UseLiveView && !IsVisible) return;
            if (!Window.UseSubFrames)
            {
                Parent.TryDraw(0);
                return;
            }  
            if (Window.LastFrameIsResize)
            {
                Window.TryDraw(0);
                return;
            }
            if (BackgroundColor.A < 0.98 || (!BlendOverride && Shader.CanBlend))
            {
                Parent.TryDraw(deapth+1);
                return;
            } 
            int SF = Window.SubFrameCount;
            // A sub-frame count of 100 falls back to a full window draw; otherwise only this
            // control is redrawn inside the parent's last drawn area.
            Action A = SF == 100 ? () => Window.TryDraw(0) : () =>
            {
                if (Window.LogFrames) Console.WriteLine("Drawing Sub Frame: " + Window.Frame.ToString() + "." + SF.ToString() + " at depth of " + deapth.ToString());
                
                Window.Context.MakeCurrent();
                // GL scissor origin is bottom-left, so the Y is flipped: with CS.Y 600, LastSY 100
                // and LastSH 50 the box starts at 450.
                GL.Scissor(Parent.LastSX, Window.CS.Y-Parent.LastSY-Parent.LastSH, Parent.LastSW,Parent.LastSH);
                Draw(Parent.LastX, Parent.LastY, Parent.LastSX, Parent.LastSY, Parent.LastSW, Parent.LastSH);
                Window.Context.SwapBuffers();

                // Drawing again after the swap puts the same change into the buffer that is now at
                // the back, so the next swap does not show the older image.
                Draw(Parent.LastX, Parent.LastY, Parent.LastSX, Parent.LastSY, Parent.LastSW, Parent.LastSH);

                Window.CheckParent(Window);


            };
            // GL calls must run on the window's thread, so the action is marshalled there when
            // called from another thread.
            if (Window.InvokeRequired)
            {
                Window.Invoke(A);
            }
            else
            {
                A();
            }
        }
        public TextureDisplay TextureDisplay
        {
            get { return td; }
            set
            {
                // Without a texture the value is not stored and nothing is rebuilt.
                if(Textures.Count == 0) return;
                td = value;
       
                // textCut is the texture's height over its width, e.g. a 64 wide by 32 tall
                // texture gives 0.5; it is used as the texture coordinate where the stretched
                // middle starts.
                float textCut = (float)Textures[0].RawSize.Value.Y / Textures[0].RawSize.Value.X;
                float buff = 0;
                switch (value)
                {
                    case TextureDisplay.Clamped:
                        Indexs = [0, 1, 3, 1, 2, 3];
                        SetPoints([
                            saf.X, laf.Y, Textures[0].MaxText.X, Textures[0].MaxText.Y,
                            saf.X, saf.Y, Textures[0].MaxText.X, 0,
                            laf.X, saf.Y, 0, 0,
                            laf.X, laf.Y, 0, Textures[0].MaxText.Y
                        ]);
                        break;
                    case TextureDisplay.TextureHorizontalCenter:
                    case TextureDisplay.ProgressHorizontalCenter:
                    case TextureDisplay.HorizontalCenter:
                        // Eight vertices: the four corners and four inner ones moved inward by
                        // buff, giving a left cap, a middle band and a right cap in six triangles.
                        Indexs = [
                            0, 1, 4,
                            1, 4, 5,
                            4, 5, 6,
                            4, 6, 7,
                            3, 6, 7,
                            2, 3, 6
                            ];
                        if (Window != null)
                        {
                            // buff stays 0 without a window, putting the inner vertices on the
                            // outer edges; TextureHorizontalCenter uses the texture height instead
                            // of the control height.
                            buff = Window.IntToWindow(Size.Y, false)+1;
                            if (value == TextureDisplay.TextureHorizontalCenter) buff = Window.IntToWindow(Textures[0].RawSize.Value.Y, false);
                        }
                        SetPoints([
                            saf.X, laf.Y, Textures[0].MaxText.X, Textures[0].MaxText.Y,
                            saf.X, saf.Y, Textures[0].MaxText.X, 0,
                            laf.X, saf.Y, 0, 0,
                            laf.X, laf.Y, 0, Textures[0].MaxText.Y,
                            saf.X-buff, laf.Y,  Textures[0].MaxText.X-textCut, Textures[0].MaxText.Y,
                            saf.X-buff, saf.Y, Textures[0].MaxText.X-textCut, 0,
                            laf.X+buff, saf.Y, textCut, 0,
                            laf.X+buff, laf.Y, textCut, Textures[0].MaxText.Y
                        ]);
                        break;
                    case TextureDisplay.Center:
                        textCut = Textures[0].RawSize.Value.X / 3f;
                        buff = 0;
                        if (Window != null)
                        {
                            if (Size.X > Textures[0].RawSize.Value.X)
                            {
                                buff = (Window.IntToWindow(Textures[0].RawSize.Value.X, false) + 1) / 3f;
                            }
                            else
                            {
                                buff = (Window.IntToWindow(Size.X, false) + 1) / 3f;
                            }
                        }
                        // Eighteen triangles over sixteen vertices, the nine cells between four x
                        // values and four y values.
                        Indexs = [
                        //MID TOP
                        0, 4, 11,
                        4, 11, 12,

                        4, 5, 12,
                        5, 12, 13,

                        1, 5, 6,
                        5, 6, 13,
                        //MID DOWN
                        10, 11, 12,
                        10, 12, 15,
                        
                        12, 13, 14,
                        12, 14 ,15,

                        6, 7, 13,
                        7, 13, 14,
                        //MIN TOP
                        3, 9, 10,
                        9, 10, 15,

                        8, 9, 14,
                        9, 14 ,15,

                        2, 7, 8,
                        7, 8 ,14
                        
                        ];
                        SetPoints([
                        saf.X, laf.Y, Textures[0].MaxText.X, Textures[0].MaxText.Y,
                        saf.X, saf.Y, Textures[0].MaxText.X, 0,
                        laf.X, saf.Y, 0, 0,
                        laf.X, laf.Y, 0, Textures[0].MaxText.Y,

                        saf.X - buff, laf.Y, Textures[0].MaxText.X - textCut, Textures[0].MaxText.Y,
                        saf.X - buff, saf.Y, Textures[0].MaxText.X - textCut, 0,
                        laf.X + buff, saf.Y, textCut, 0,
                        laf.X + buff, laf.Y, textCut, Textures[0].MaxText.Y,

                        saf.X - buff, laf.Y, Textures[0].MaxText.X - textCut, Textures[0].MaxText.Y,
                        saf.X - buff, saf.Y, Textures[0].MaxText.X - textCut, 0,
                        laf.X + buff, saf.Y, textCut, 0,
                        laf.X + buff, laf.Y, textCut, Textures[0].MaxText.Y,

                        saf.X - buff, laf.Y, Textures[0].MaxText.X - textCut, Textures[0].MaxText.Y,
                        saf.X - buff, saf.Y, Textures[0].MaxText.X - textCut, 0,
                        laf.X + buff, saf.Y, textCut, 0,
                        laf.X + buff, laf.Y, textCut, Textures[0].MaxText.Y
                        ]);
                        break;
                }
                // Indexs is replaced before SetPoints so SetPoints uploads the matching index
                // list.
                if (Parent != null) Parent.TryDraw(0);

            }

        }
        /// <summary>
        /// Writes one textured vertex (x, y, u, v) at start, which must be a multiple of 4 for the
        /// layout SetPoints expects.
        /// </summary>
        static void SetPoint(float[] temp, int start, float X,float Y,float Tx, float Ty)
        {
            temp[start] = X;
            temp[start+1] = Y;
            temp[start+2] = Tx;
            temp[start+3] = Ty;
        }
        /// <summary>
        /// Rebuilds the whole vertex array from loc_, Size and the current TextureDisplay and
        /// uploads it; draw decides whether SetPoints may also redraw the parent.
        /// </summary>
        public override void UpdateOpenGLCords(bool draw = false)
        {
            if (Window == null || Parent == null) return;

            float[] temp;
            // Array size is vertex count times floats per vertex: 4 x 2 = 8 untextured, 4 x 4 = 16
            // for Clamped, 8 x 4 = 32 for the horizontal modes and 16 x 4 = 64 for Center.
            if (Textures.Count == 0)
            {
                temp = new float[8];
            }else
            switch (TextureDisplay)
                {
                case TextureDisplay.Clamped: temp = new float[16]; break;
                case TextureDisplay.HorizontalCenter:
                case TextureDisplay.TextureHorizontalCenter:
                case TextureDisplay.ProgressHorizontalCenter: temp = new float[32]; break;

                case TextureDisplay.Center: temp = new float[64]; break;
                default:
                    temp = new float[16]; break;


            }

                laf.X = Parent.IntToWindow(loc_.X, false);
                laf.Y = Parent.IntToWindow(loc_.Y, true);
                // The ternaries pick the offsets of the same corner coordinates for 2-float or
                // 4-float vertices.
                temp[(!Textures.Any() ? 4 : 8)] = laf.X;
                temp[(!Textures.Any() ? 6 : 12)] = laf.X;
                temp[1] = laf.Y;
                temp[(!Textures.Any() ? 7 : 13)] = laf.Y;

                saf.X = Parent.IntToWindow(Size.X + loc_.X, false);
                saf.Y = Parent.IntToWindow(Size.Y + loc_.Y, true);
                temp[0] = saf.X;
                temp[(!Textures.Any() ? 2 : 4)] = saf.X;
                temp[(!Textures.Any() ? 3 : 5)] = saf.Y;
                temp[(!Textures.Any() ? 5 : 9)] = saf.Y;

                // Texture coordinates left unwritten keep the array's default of 0, which supplies
                // the zero u and v values of the corners.
                if (Textures.Count > 0)
                {
                    Vector2i sizef = Size;
                    float buff = Window.IntToWindow(Size.Y, false) + 1;
                    float textCut = (float)Textures[0].RawSize.Value.Y / Textures[0].RawSize.Value.X;
                    if (TextureDisplay == TextureDisplay.Center)
                    {
                        if (sizef.X > Textures[0].RawSize.Value.X)
                        {
                            buff = (Window.IntToWindow(Textures[0].RawSize.Value.X, false) + 1) / 3f;
                        }
                        else
                        {
                            buff = (Window.IntToWindow(sizef.X, false) + 1) / 3f;

                        }
                        textCut = Textures[0].MaxText.X/3f;
                    }
                    // For TextureHorizontalCenter the inner vertices are placed by texture height
                    // rather than control height.
                    if (TextureDisplay == TextureDisplay.TextureHorizontalCenter) buff = Window.IntToWindow(Textures[0].RawSize.Value.Y, false);
                    switch (TextureDisplay)
                    {
                        case TextureDisplay.Clamped:
                            temp[2] = Textures[0].MaxText.X;
                            temp[3] = Textures[0].MaxText.Y;
                            temp[6] = Textures[0].MaxText.X;
                            temp[15] = Textures[0].MaxText.Y;
                            break;
                        case TextureDisplay.HorizontalCenter:
                        case TextureDisplay.TextureHorizontalCenter:
                            temp[2] = Textures[0].MaxText.X;
                            temp[3] = Textures[0].MaxText.Y;
                            temp[6] = Textures[0].MaxText.X;
                            temp[15] = Textures[0].MaxText.Y;
                            temp[16] = saf.X-buff;temp[17] = laf.Y;temp[18] = Textures[0].MaxText.X-textCut; temp[19] = 1;
                            temp[20] = saf.X-buff;temp[21] = saf.Y;temp[22] = Textures[0].MaxText.X-textCut; temp[23] =0;
                            temp[24] = laf.X+buff; temp[25] = saf.Y; temp[26] = textCut;temp[27] =0;
                            temp[28] = laf.X+buff; temp[29] = laf.Y; temp[30] = textCut;temp[31] = 1;
                            break;
                        case TextureDisplay.Center:
                            temp[2] = Textures[0].MaxText.X;
                            temp[3] = Textures[0].MaxText.Y;
                            temp[6] = Textures[0].MaxText.X;
                            temp[15] = Textures[0].MaxText.Y;

                            int smallest;
                            // smallest and smallest2 end up equal to the least of the control and
                            // texture width and height, so the corner cells are square in pixels;
                            // e.g. Size (200,40) with a 30x30 texture gives 30 and an inset of
                            // 31/3.
                            if (this.Size.Y > Textures[0].RawSize.Value.Y)
                            {
                                smallest = Textures[0].RawSize.Value.Y;
                            }
                            else
                            {
                                smallest = this.Size.Y;
                            }
                            int smallest2;
                            if (this.Size.X > Textures[0].RawSize.Value.X)
                            {
                                smallest2 = Textures[0].RawSize.Value.X;
                            }
                            else
                            {
                                smallest2 = this.Size.X;
                            }

                            if (smallest > smallest2)
                            {
                                smallest = smallest2;
                            }
                            else
                            {
                                smallest2 = smallest;
                            }
                            float scutty = (smallest + 1) / 3f;
                            buff = (smallest2 + 1) / 3f;
                            // Vertices 4 to 7 sit on the outer edges, inset along them; vertices 8
                            // to 15 copy x from one already written vertex and y from another,
                            // completing the 4 by 4 grid.
                            SetPoint(temp, 16, temp[0], temp[1] + scutty, temp[2], temp[3] - temp[3] * textCut);
                            SetPoint(temp, 20, temp[0], temp[5] - scutty, temp[2], temp[3] * textCut);
                            SetPoint(temp, 24, temp[4] - buff, temp[5], temp[2] - temp[2] * textCut, temp[7]);
                            SetPoint(temp, 28, temp[8] + buff, temp[5], temp[2] * textCut, temp[7]);
                            SetPoint(temp, 32, temp[8], temp[21], temp[10], temp[23]);
                            SetPoint(temp, 36, temp[8], temp[17], temp[10], temp[19]);
                            SetPoint(temp, 40, temp[28], temp[1], temp[30], temp[3]);
                            SetPoint(temp, 44, temp[24], temp[1], temp[26], temp[3]);
                            SetPoint(temp, 48, temp[24], temp[17], temp[26], temp[19]);
                            SetPoint(temp, 52, temp[24], temp[21], temp[26], temp[23]);
                            SetPoint(temp, 56, temp[28], temp[21], temp[30], temp[23]);
                            SetPoint(temp, 60, temp[28], temp[17], temp[30], temp[19]);

                            break;

                        case TextureDisplay.ProgressHorizontalCenter:
                        
                            // Three cases by shape: wider than twice the height keeps both caps;
                            // between that and square moves the right inner vertices to the edge
                            // and shortens the texture; taller than wide collapses the extras onto
                            // the right edge.
                            if(sizef.X > sizef.Y)
                            {
                                if(sizef.X >  sizef.Y + sizef.Y) { 
                                    temp[2] = Textures[0].MaxText.X;
                                    temp[3] = Textures[0].MaxText.Y;
                                    temp[6] = Textures[0].MaxText.X;
                                    temp[15] = Textures[0].MaxText.Y;
                                    temp[16] = saf.X - buff; temp[17] = laf.Y; temp[18] = Textures[0].MaxText.X-textCut; temp[19] = 1;
                                    temp[20] = saf.X - buff; temp[21] = saf.Y; temp[22] = 1- textCut; temp[23] = 0;
                                    temp[24] = laf.X + buff; temp[25] = saf.Y; temp[26] = textCut; temp[27] = 0;
                                    temp[28] = laf.X + buff; temp[29] = laf.Y; temp[30] = textCut; temp[31] = 1;
                                }else
                                {
                                    // With Size (150,100) and textCut 0.5 this is (0.666666 +
                                    // 50/100 x 0.5) x MaxText.X, i.e. about 0.917 x MaxText.X.
                                    temp[2] = (0.666666f+(float)(sizef.X - sizef.Y) / sizef.Y * textCut) * Textures[0].MaxText.X;
                                    temp[3] = Textures[0].MaxText.Y;
                                    temp[6] = temp[2];                              
                                    temp[15] = Textures[0].MaxText.Y;    
                                    temp[16] = saf.X; temp[17] = laf.Y; temp[18] = temp[2];          temp[19] = 1;
                                    temp[20] = saf.X; temp[21] = saf.Y; temp[22] = temp[2];          temp[23] = 0;
                                    temp[24] = laf.X + buff; temp[25] = saf.Y; temp[26] = textCut; temp[27] = 0;
                                    temp[28] = laf.X + buff; temp[29] = laf.Y; temp[30] = textCut; temp[31] = 1;
                                }
                            }else
                            {
                                // With Size (50,100) and textCut 0.5 the right edge samples u =
                                // 0.25.
                                temp[2] = (float)sizef.X / sizef.Y * textCut;
                                temp[3] = Textures[0].MaxText.Y;
                                temp[6] = temp[2];
                                temp[15] = Textures[0].MaxText.Y; 
                                temp[16] = saf.X; temp[17] = laf.Y; temp[18] = temp[2];    temp[19] = Textures[0].MaxText.Y;
                                temp[20] = saf.X; temp[21] = saf.Y; temp[22] = temp[2];    temp[23] = 0;
                                temp[24] = saf.X; temp[25] = saf.Y; temp[26] = temp[2];    temp[27] = 0;
                                temp[28] = saf.X; temp[29] = laf.Y; temp[30] = temp[2];    temp[31] = Textures[0].MaxText.Y;
                            }
                            break;
                    }
                }
        

            // Uploading with UpdateOnCALL set to draw lets callers recompute coordinates without
            // triggering a parent redraw each time.
            UpdateOnCALL = draw;
            SetPoints(temp);
            UpdateOnCALL = true;
        }
    }
}
