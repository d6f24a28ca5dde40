/*
 * Draws text with each character tinted along a red, yellow, green, cyan, blue, magenta ramp,
 * chosen by its position in the string. The Text setter measures the string into Size, TrueHeight
 * and PostiveTrueHeight. LoadToParent must run before drawing: it binds the window and parent,
 * picks the shader, prepares the glyph caches in Label._characters and takes a share of a quad
 * kept per GL context. Draw then renders one textured quad per glyph, creating missing glyph
 * textures on demand, with SetCol giving each quad its colour. Clicks arrive through the window's
 * MouseDown event, which LoadToParent subscribes and Clean removes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects.Core;
using GraphicsManager.Structs;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Common.Input;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;

namespace GraphicsManager.Objects;

public class RainbowLabel : ILabel
{
    /// <inheritdoc />
    public Enums.ObjectAnchor Anchor { get; set; } = Enums.ObjectAnchor.Left | Enums.ObjectAnchor.Top;
    private Vector2 laf;
    private Vector2 saf;

    /// <summary>
    /// Draw rotates the whole string by Atan2(DIR.Y, DIR.X), so the default (1, 0) gives no
    /// rotation and (0, 1) gives a quarter turn.
    /// </summary>
    public Vector2 DIR { get; set; } = new Vector2(1, 0);

    public float Scale { get; set; } = 1f;

    public Color4 Color { get; set; } = new Color4(255, 255, 255, 255);
    public MouseCursor HoverMouse { get; set; } = MouseCursor.Default;
    /// <summary>
    /// When set, measuring and drawing use this character in place of every character of Text,
    /// newlines included.
    /// </summary>
    private char? pc = null;

    public RainbowLabel(FontFamily fontFamily)
    {
        this.Font = FontInteraction.Load(fontFamily);
    }

    public RainbowLabel(FontInteraction interaction)
    {
        this.Font = interaction;
    }

    public BetterContextMenu ContextMenu { get; set; }
    public IParent Parent { get; private set; }

    public Vector2 LocationAsFloat => laf;

    public Vector2 SizeAsFloat => saf;

    public char? PasswordChar
    {
        get { return pc; }
        set
        {
            pc = value;
            // Reassigning Text re-runs the measurement so that Size matches the mask glyphs.
            Text = Text;
            Parent?.TryDraw();
        }
    }

    private bool _Visible = true;

    public bool Visible
    {
        get => _Visible;
        set
        {
            _Visible = value;
            if (Parent != null && Loaded)
            {
                Parent.TryDraw();
            }
        }
    }

    private string text = string.Empty;

    public int VAO { get; private set; }

    public void Focus()
    {
        
    }

    public void UnFocus()
    {
        
    }

    public int VBO { get; private set; }

    /// <summary>
    /// The Position index of the Letter. this must not be under 0 or over the Text.Char count.
    /// </summary>
    public Vector2i GetSizeOfChar(int Index)
    {
        // Measures from the first character through Index inclusive. Width is the furthest glyph
        // right edge seen, and height starts at one scaled line and grows by a line plus
        // Font.ExtraLinePixels per newline. The advance is shifted right by 6, dividing it by 64,
        // so an advance of 640 moves the pen 10 pixels at Scale 1.
        float h = Font.PixelHeight * Scale;
        float w = 0;
        float lx = 0;
        for (int i = 0; i < Index + 1; i++)
        {
            char ch;
            if (PasswordChar == null)
            {
                ch = Text[i];
            }
            else
            {
                ch = PasswordChar.Value;
            }

            if (ch == '\n')
            {
                lx = 0;
                h += Font.PixelHeight * Scale;
                h += Font.ExtraLinePixels;
            }
            else
            {
                Character chara = Texture.GetChar(Font, ch);

                float w_ = chara.Size.X * Scale;
                float x_ = lx + chara.Bearing.X * Scale;
                lx += (chara.Advance >> 6) * Scale;
                // x_ is taken before the pen advances, so the last character's advance never
                // widens the result.
                if (x_ + w_ >= w) w = x_ + w_;
            }
        }

        return new Vector2i((int)w, (int)h);
    }

    public string Text
    {
        get => text;
        set
        {
            if (value == null)
            {
                value = string.Empty;
            }

            text = value;

            // h is the top offset of the current line, h2 is the lowest glyph bottom so far, and
            // yh is the tallest bearing on the first line only.
            int curyy = 0;
            double h = 0, h2 = 0;
            double yh = 0;
            double w = 0;
            double lx = 0;
            for (int i = 0; i < value.Length; i++)
            {
                char ch;
                if (PasswordChar == null)
                {
                    ch = value[i];
                }
                else
                {
                    ch = PasswordChar.Value;
                }

                if (ch == '\n')
                {
                    lx = 0;
                    // A newline starts the next line at the lowest bottom reached so far, so no
                    // ExtraLinePixels are added here, unlike in GetSizeOfChar and Draw.
                    h = h2;
                    curyy++;
                }
                else
                {
                    Character chara = Texture.GetChar(Font, ch);
                    var w_ = chara.Size.X * Scale;
                    var x_ = lx + chara.Bearing.X * Scale;
                    // A glyph's bottom is its descent below the baseline plus one PixelHeight,
                    // offset by the line top; for example, Size.Y 12, Bearing.Y 10, PixelHeight 16
                    // and Scale 1 give 2 + 16 = 18.
                    double h_ = ((chara.Size.Y - chara.Bearing.Y) * Scale + Font.PixelHeight * Scale);

                    h_ += h;
                    lx += (chara.Advance >> 6) * Scale;
                    if (x_ + w_ >= w) w = x_ + w_;
                    if (h_ > h2) h2 = h_;
                    if (curyy == 0 && yh < chara.Bearing.Y) yh = chara.Bearing.Y;
                }
            }

            this.Size = new Vector2i((int)w, (int)h2);
            PostiveTrueHeight = (int)yh;
            // TrueHeight drops the space above the first line's tallest glyph; for example, h2 18,
            // PixelHeight 16 and yh 10 give 18 - 6 = 12.
            TrueHeight = (int)(h2 - (Font.PixelHeight - yh));

            // Redrawing waits until the label is loaded and the window allows control updates. If
            // making the context current fails, the exception is printed and the redraw still goes
            // ahead.
            if (Loaded && this.Window != null && this.Window.CanControleUpdate)
            {
                if (!this.Window.Context.IsCurrent)
                {
                    try
                    {
                        this.Window.Context.MakeCurrent();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
                GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);

                Parent.TryDraw();
            }
        }
    }

    public Shader Shader { get; set; }

    /// <inheritdoc />
    public FontInteraction Font { get; }

    /// <inheritdoc />
    public Vector2i Distance { get; set; }

    public int TrueHeight;
    public int PostiveTrueHeight;

    private Vector2i loc_;

    public Vector2i Location
    {
        get => loc_;
        set => SetLocation(value.X, value.Y);
    }

    public void SetLocation(int x, int y)
    {
        loc_ = new Vector2i(x, y);
        // The location is stored even before loading, and LoadToParent reassigns it so that it
        // takes effect then.
        if (this.Window == null || Parent == null)
        {
            return;
        }

        if (this.Window.CanControleUpdate && Loaded)
        {
            this.Parent.TryDraw();
            if (!this.Window.Context.IsCurrent)
                this.Window.Context.MakeCurrent();
        }
    }

    private int maxy = 0;
    private int maxx = 0;
    private Vector2i _size;

    public Vector2i Size
    {
        get => _size;
        set => _size = value;
    }

    public void SetSize(int w, int h)
    {
        _size = new Vector2i(w, h);
    }

    public List<SubHitBox> SubHitBoxes { get; } = new List<SubHitBox>();

    public bool IsVisible { get; private set; }

    public void NotifiNotVisible()
    {
        IsVisible = false;
    }

    public event Func<IRenderObject, string[], Task> FilesDroped;

    public void SendFilesEvent(string[] Files)
    {
        this.FilesDroped?.Invoke(this, Files);
    }

    /// <inheritdoc />
    public void Clean()
    {
        // Window must already be set, so Clean depends on LoadToParent having run. The shared
        // count is lowered by one unless the result would be zero, and the buffer and vertex array
        // stay allocated either way.
        var (vbo, vao, count) = _buffers[this.Window.Context];
        if ((count - 1) != 0)
        {
            _buffers[this.Window.Context] = new(vbo, vao, count - 1);
        }

        this.Size = new Vector2i(0, 0);
        this.Window.MouseDown -= WindowOnMouseDown;
        Loaded = false;
        // Loaded is cleared first, so the Visible setter asks for no redraw.
        Visible = false;
    }

    public Vector2i ScissorLocation { get; private set; }
    public event Func<IRenderObject, Task> SizeChanged;

    public void Draw(int ox, int oy, int sx, int sy, int sw, int sh)
    {
        if (this.Visible)
        {
            if (!Loaded || Font == null)
            {
                return;
            }

            if (!this.Window.Context.IsCurrent)
                this.Window.Context.MakeCurrent();
            Shader.Use();

            GL.Enable(EnableCap.Blend);
            // The projection is in window pixels with y 0 at the top, so y grows downward. It goes
            // to uniform location 1, while location 0 takes each glyph's transform and location 2
            // its colour.
            Matrix4 matrix = Matrix4.CreateOrthographicOffCenter(0, this.Window.Size.X, this.Window.Size.Y, 0, -1, 1);
            GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
            GL.BlendFunc(0, BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.UniformMatrix4(1, false, ref matrix);


            GL.BindVertexArray(VAO);

            Matrix4 Angle = Matrix4.CreateRotationZ((float)Math.Atan2(DIR.Y, DIR.X));

            // Moves the origin to the label's location in window coordinates, lowered by one
            // scaled line so the first baseline sits PixelHeight * Scale below the top.
            // IntToWindow(0, …) adds the parent's offset on each axis.
            Matrix4 rt = Matrix4.CreateTranslation(new Vector3(loc_.X + Parent.IntToWindow(0, false),
                loc_.Y + Font.PixelHeight * Scale + Parent.IntToWindow(0, true), 0));
            float x_ = 0;
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
            TextureUnit u;
            // The location number of u_texture, from 0 to 9, picks which texture unit is made
            // active.
            int loc = Shader.GetUniformLocation("u_texture");
            u = loc switch
            {
                0 => TextureUnit.Texture0,
                1 => TextureUnit.Texture1,
                2 => TextureUnit.Texture2,
                3 => TextureUnit.Texture3,
                4 => TextureUnit.Texture4,
                5 => TextureUnit.Texture5,
                6 => TextureUnit.Texture6,
                7 => TextureUnit.Texture7,
                8 => TextureUnit.Texture8,
                9 => TextureUnit.Texture9,
            };
            GL.ActiveTexture(u);
            GL.Uniform2(Shader.GetUniformLocation("scale"), 1f, 1f);
            GL.Uniform2(Shader.GetUniformLocation("offset"), 0f, 0f);
            float yy = 0;
            for (int i = 0; i < Text.Length; i++)
            {
                // Newlines still take an index here, so they move the colour ramp along.
                var col = SetCol(i);

                GL.Uniform4(2, col);

                char c;
                if (PasswordChar == null)
                {
                    c = Text[i];
                }
                else
                {
                    c = PasswordChar.Value;
                }

                bool InternalLine = c == '\n';
                // Glyphs missing from this context's cache for the font are rendered to a texture
                // first. The lookup below draws only if the glyph is present afterwards.
                if (!Label._characters[this.Window.Context][Font].ContainsKey(c) && !InternalLine)
                {
                    Texture.TextureForChar(this.Window.Context, Font, c, Shader);
                }

                if (InternalLine)
                {
                    // A newline moves down one scaled line plus Font.ExtraLinePixels and returns
                    // the pen to x 0.
                    yy += Font.PixelHeight * Scale;
                    yy += Font.ExtraLinePixels;
                    x_ = 0;
                    continue;
                }

                if (Label._characters[this.Window.Context][Font].ContainsKey(c))
                {
                    Character ch = Label._characters[this.Window.Context][Font][c];
                    var w = ch.Size.X * Scale;
                    var h = ch.Size.Y * Scale;
                    var x = x_ + ch.Bearing.X * Scale;
                    // The unit quad spans y -1 to 0. Scaled by h and moved down by the descent,
                    // its top lands Bearing.Y * Scale above the baseline and its bottom sits at
                    // the descent below it.
                    var y_ = (ch.Size.Y - ch.Bearing.Y) * Scale;
                    y_ += yy;
                    x_ += (ch.Advance >> 6) * Scale;
                    Matrix4 msc = Matrix4.CreateScale(new Vector3(w, h, 1));
                    Matrix4 mt = Matrix4.CreateTranslation(new Vector3(x, y_, 0));
                    // OpenTK multiplies row vectors, so these steps apply left to right: size the
                    // quad, place it on the line, rotate about the label origin by DIR, then move
                    // it to the label's location.
                    Matrix4 trans = msc * mt * Angle * rt;
                    GL.UniformMatrix4(0, false, ref trans);
                    ch.Texture.Use();


                    GL.DrawArrays(PrimitiveType.Triangles, 0, 6);
                }
            }
        }
    }

    /// <inheritdoc />
    public virtual void SendKeyEvent(KeyboardKeyEventArgs KeyArgs)
    {
    }

    /// <inheritdoc />
    public virtual void SendClipEvent(string ClipString)
    {
    }

    public void ForceDistanceUpdate()
    {
    }

    public void ForceDistanceUpdate(IParent parent)
    {
    }

    /// <summary>
    /// Splits the text into fifths of q1 characters each (rounded) and blends one channel across
    /// each fifth: red to yellow, yellow to green, green to cyan, cyan to blue, then blue to
    /// magenta. For 10 characters q1 is 2, so index 1 gives d 0.5 and (255, 127, 0), index 2 starts
    /// at yellow, and index 9 gives (127, 0, 255).
    /// </summary>
    public Color4 SetCol(int index)
    {
        var q1 = Math.Round((Text.Length / 5D));
        var q2 = Math.Round(q1 * 2);
        var q3 = Math.Round(q1 * 3);
        var q4 = Math.Round(q1 * 4);
        // q1 rounds to 0 only for one or two characters, which take fixed colours; an empty Text
        // falls to the default branch and throws.
        if (q1 < 1)
        {
            switch (Text.Length)
            {
                case 1:
                    return new Color4(255, 0, 0, 255);
                case 2:
                    return index switch
                    {
                        0 => new Color4(255, 0, 0, 255),
                        1 => new Color4(255, 255, 0, 255),
                        _ => throw new ArgumentOutOfRangeException(nameof(index), index, null)
                    };
                case 3:
                    return index switch
                    {
                        0 => new Color4(255, 0, 0, 255),
                        1 => new Color4(255, 255, 0, 255),
                        2 => new Color4(0, 255, 0, 255),
                        _ => throw new ArgumentOutOfRangeException(nameof(index), index, null)
                    };
                case 4:
                    return index switch
                    {
                        0 => new Color4(255, 0, 0, 255),
                        1 => new Color4(255, 255, 0, 255),
                        2 => new Color4(0, 255, 0, 255),
                        3 => new Color4(0, 255, 255, 255),
                        _ => throw new ArgumentOutOfRangeException(nameof(index), index, null)
                    };
                case 5:
                    return index switch
                    {
                        0 => new Color4(255, 0, 0, 255),
                        1 => new Color4(255, 255, 0, 255),
                        2 => new Color4(0, 255, 0, 255),
                        3 => new Color4(0, 255, 255, 255),
                        4 => new Color4(0, 0, 255, 255),
                        _ => throw new ArgumentOutOfRangeException(nameof(index), index, null)
                    };
                default:
                    throw new ArgumentOutOfRangeException(nameof(Text.Length), Text.Length, null);
            }
        }

        if (index + 1 <= q1)
        {
            var d = (index / q1);
            if (d > 1) d = 1;
            //         (255, x, 0)
            return new Color4(255, (byte)(d * 255), 0, 255);
        }

        if (index + 1 <= q2)
        {
            var d = ((index - q1) / q1);
            if (d > 1) d = 1;
            //           (x, 255, 0)
            return new Color4((byte)(255 - (d * 255)), 255, 0, 255);
        }

        if (index + 1 <= q3)
        {
            var d = ((index - q2) / q1);
            if (d > 1) d = 1;
            //           (0, 255, x)
            return new Color4(0, 255, (byte)(d * 255), 255);
        }

        {
            if (index + 1 <= q4)
            {
                var d = ((index - q3) / q1);
                if (d > 1) d = 1;
                //           (0, x, 255)
                return new Color4(0, (byte)(255 - (d * 255)), 255, 255);
            }
            else
            {
                var d = ((index - q4) / q1);
                //          (x, 0, 255)
                if (d > 1)
                {
                    d -= 1;
                    return new Color4(255, 0, (byte)(255 - (d * 255)), 255);
                }
                else
                {
                    return new Color4((byte)(d * 255), 0, 255, 255);
                }
            }
        }
    }

    public IWindow Window { get; private set; }

    /// <summary>
    /// For each GL context, holds the shared quad's buffer, its vertex array, and the number of
    /// labels using them.
    /// </summary>
    private static Dictionary<IGLFWGraphicsContext, (int, int, int)> _buffers = new Dictionary<IGLFWGraphicsContext, (int, int, int)>();

    public void LoadToParent(IParent parent, IWindow win)
    {
        if (Loaded)
        {
            return;
        }

        //Char
        if (!Label._characters.ContainsKey(win.Context))
        {
            Label._characters.Add(win.Context,
                new Dictionary<FontInteraction, System.Collections.Generic.Dictionary<uint, Character>>());
        }

        if (!Label._characters[win.Context].ContainsKey(this.Font))
        {
            Label._characters[win.Context].Add(this.Font, new Dictionary<uint, Character>());
        }

        // Label.DefaultTextShader must already hold an entry for this context.
        if (Shader == null)
        {
            Shader = Label.DefaultTextShader[win.Context];
        }

        Parent = parent;
        this.Window = win;
        this.Window.MouseDown += WindowOnMouseDown;
        if (!this.Window.Context.IsCurrent)
            this.Window.Context.MakeCurrent();

        GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
        GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);

        if (!_buffers.ContainsKey(win.Context))
        {
            // A unit quad as two triangles, with each vertex a 2D position followed by a UV.
            // Positions run 0 to 1 in x and -1 to 0 in y, with v 0 at y -1 and v 1 at y 0.
            float[] tris =
            {
                //Pos,    UV
                0, -1,   0, 0,
                0, 0,   0, 1,
                1, 0,   1, 1,
                0, -1,   0, 0,
                1, 0,   1, 1,
                1, -1,   1, 0,
            };

            int vb = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, vb);
            GL.BufferData(BufferTarget.ArrayBuffer, sizeof(float) * tris.Length, tris, BufferUsageHint.StaticDraw);
            var va = GL.GenVertexArray();
            GL.BindVertexArray(va);
            GL.EnableVertexAttribArray(0);
            // The stride is four floats: attribute 0 reads the position at offset 0 and attribute
            // 1 reads the UV at an offset of two floats.
            GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, false,
                sizeof(float) * (2 + 2), 0);
            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, sizeof(float) * (2 + 2),
                2 * sizeof(float));
            _buffers.Add(win.Context, new (vb, va, 0));
        }
        var (vbo, vao, count) = _buffers[win.Context];
        VBO = vbo;
        VAO = vao;
        // Each load adds one to the context's user count.
        _buffers[win.Context] = new(VBO, VAO, count + 1);


        GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
        GL.BindVertexArray(0);


         Loaded = true;
         // Loaded is set first so that reassigning Text and Location re-measures the text and
         // requests a redraw, now that a window and parent exist.
         this.Text = this.Text;
         this.Location = this.Location;
         // Distance records the space left to the parent's right and bottom edges; for example, a
         // 200-wide parent with a 50-wide label at x 30 gives 120.
         this.Distance = new Vector2i(this.Parent.Size.X - this.Size.X - this.Location.X,
             this.Parent.Size.Y - this.Size.Y - this.Location.Y);

         this.WindowLoaded?.Invoke(this);
    }

    private void WindowOnMouseDown(MouseButtonEventArgs obj)
    {
        // Every mouse press in the window arrives here. A left press inside raises Clicked, and a
        // right press inside opens ContextMenu only while this label is the hovered control. A
        // press of any button other than right hides a visible menu, wherever it lands.
        if (MouseInside && obj.Button == MouseButton.Left)
        {
            this.Clicked?.Invoke(this);
        }

        if (MouseInside && obj.Button == MouseButton.Right)
        {
            if (ContextMenu != null && this.Window.HoveringControl == this)
            {
                ContextMenu.ShowContext(this.Window);
            }
        }

        if (obj.Button != MouseButton.Right)
        {
            if (ContextMenu != null)
            {
                if (ContextMenu.Visible)
                {
                    ContextMenu.HideContext(this.Window);
                }
            }
        }
    }

    private bool mi;
    public bool MouseInside
    {
        get => mi;
        set
        {
            if (this.Window == null)
            {
                return;
            }

            // mi changes only when the requested state agrees with the window's hover state, so
            // true is ignored while another control is hovered. Each accepted assignment raises
            // MouseEnter or MouseLeave again, even if mi already held that value.
            if (this.Window.HoveringControl == this && value == true)
            {
                mi = value;
                this.MouseEnter?.Invoke(this);
            }

            if (this.Window.HoveringControl != this && value == false)
            {
                mi = value;
                this.MouseLeave?.Invoke(this);
            }
        }
    }

    /// <inheritdoc />
    public bool AllowHoverFromBehind { get; set; } = false;

    /// <inheritdoc />
    public bool IgnoreHover { get; set; }

    /// <inheritdoc />
    public event Func<IRenderObject, Task> Clicked;

    public event Func<IRenderObject, Task> WindowLoaded;
    public event Func<IRenderObject, Task> MouseEnter;
    public event Func<IRenderObject, Task> MouseLeave;
    public object Tag { get; set; }

    public bool Loaded { get; private set; }
}
