/*
 * Lays out and draws one text label with OpenGL, one textured quad per glyph. Setting Text,
 * MaxSize or PasswordChar rebuilds text_Calculated, a copy of the text with word-wrap breaks
 * inserted, and sets Size from it. GetCharLocation and Draw both walk that copy. Glyph bitmaps and
 * the quad buffers sit in static tables keyed by graphics context and are shared by every label on
 * that context. LoadToParent must run before drawing, because it attaches the parent and window,
 * reuses or creates the shared buffers and reruns layout.
 */
#region

using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using GraphicsManager.Structs;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Common.Input;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;
using System.Runtime.CompilerServices;
using System.Text;
using PixelFormat = OpenTK.Graphics.OpenGL4.PixelFormat;

#endregion

namespace GraphicsManager.Objects.Core;

public class LabelBase : ILabel
{
    /// <summary>
    /// Glyph cache shared by all labels, keyed by graphics context, then font, then character code.
    /// LoadToParent creates the inner tables, and Draw fills missing entries through
    /// Texture.TextureForChar.
    /// </summary>
    public static readonly Dictionary<IGLFWGraphicsContext, Dictionary<FontInteraction, Dictionary<uint, Character>>> _characters = new();
    public ObjectAnchor Anchor { get; set; } = ObjectAnchor.Left | ObjectAnchor.Top;
    protected Vector2 laf;
    protected Vector2 saf;
    protected bool _Visible = true;
    protected Vector2i? msize;
    protected string text = string.Empty;
    protected string text_Calculated = string.Empty;
    protected char? pc;
    protected Vector2i loc_;
    protected Vector2i _size;
    /// <summary>
    /// Shared quad per context. Item1 is the vertex buffer, Item2 the vertex array, and Item3 a
    /// count of labels loaded on that context, raised by LoadToParent and lowered by Clean.
    /// </summary>
    protected static Dictionary<IGLFWGraphicsContext, Tuple<int, int, int>> GlobalBuffers = new();

    public virtual Vector2 DIR { get; set; } = new(1, 0);
    public List<SubHitBox> SubHitBoxes { get; } = new();
    public virtual float Scale { get; set; } = 1;
    public MouseCursor HoverMouse { get; set; } = MouseCursor.Default;

    public LabelBase(FontFamily fontFamily)
    {
        Font = FontInteraction.Load(fontFamily);
    }

    public LabelBase(FontInteraction interaction)
    {
        Font = interaction;
    }

    public BetterContextMenu ContextMenu { get; set; } = null;

    /// <summary>
    /// The parent of the Object
    /// </summary>
    public IParent Parent { get; protected set; }

    public Vector2 LocationAsFloat
    {
        get => laf;
    }

    public Vector2 SizeAsFloat
    {
        get => saf;
    }

    public virtual Vector2i? MaxSize
    {
        get => msize;
        set
        {
            // Reruns the same wrap pass as the Text setter with the new limit, rebuilding
            // text_Calculated and Size. It leaves TrueHeight unchanged and requests no redraw. A
            // null limit skips the wrap scan, so only the text's own breaks remain.
            msize = value;
            var b = new StringBuilder();
            float mw = 0;
            float y = 1;
            float cx = 0;
            for (var i = 0; i < Text.Length; i++)
            {
                var c = PasswordChar == null ? Text[i] : PasswordChar.Value;
                if (c == '\n')
                {
                    y++;
                    b.Append(c);
                    cx = 0;
                    continue;
                }

                var fc = Window == null
                    ? Texture.GetChar(Font, c)
                    : Texture.GetChar(Font, c, Window.Context);
                // At the first character of a word, the whole word's advances are summed from the
                // pen. If that passes MaxSize.X, a break goes in before the word and the pen
                // returns to zero, leaving the space at the end of the previous line. Example with
                // limit 100, pen at 90 and a word with advances 8 and 8: the sum 106 exceeds 100,
                // so the word moves down.
                if (i > 0 && text[i - 1] == ' ')
                {
                    var t = 0;
                    var ccx = cx;
                    while (MaxSize != null)
                    {
                        if (t + i == Text.Length)
                            break;
                        if (text[t + i] == ' ')
                            break;

                        var cfc = Window == null
                            ? Texture.GetChar(Font, text[t + i])
                            : Texture.GetChar(Font, text[t + i], Window.Context);
                        // Shifting right by 6 divides the advance by 64 into whole pixels (576 >>
                        // 6 = 9) before Scale is applied.
                        ccx += (cfc.Advance >> 6) * Scale;
                        if (ccx > MaxSize.Value.X)
                        {
                            cx = 0;
                            y++;
                            b.Append('\n');
                            break;
                        }

                        t++;
                    }
                }

                b.Append(c);
                var w = fc.Size.X * Scale;
                var xPos = cx + fc.Bearing.X * Scale;
                cx += (fc.Advance >> 6) * Scale;
                if (xPos + w >= mw)
                    mw = xPos + w;
            }

            text_Calculated = b.ToString();
            // Each line counts LineHeight plus the font's ExtraLinePixels. Two lines at 20 and 3
            // give 40 + 6 = 46.
            Size = new Vector2i((int)mw, (int)(y * LineHeight) + (int)(y * Font.ExtraLinePixels));
        }
    }

    public char? PasswordChar
    {
        get => pc;
        set
        {
            pc = value;
            // Reassigning Text reruns layout so the text is measured with the mask glyph.
            Text = Text;
            Parent?.TryDraw();
        }
    }

    public virtual bool Visible
    {
        get => _Visible;
        set
        {
            _Visible = value;
            if (Parent != null && Loaded)
                Parent.TryDraw();
        }
    }

    public int VAO { get; protected set; }
    public virtual void Focus() {}

    public virtual void UnFocus() { }

    public int VBO { get; protected set; }

    /// <summary>
    /// returns the size of the char at the index
    /// </summary>
    public virtual Vector2i GetSizeOfChar(int Index)
    {
        float x = 0;
        float y = 0;
        var c = PasswordChar == null ? Text[Index] : PasswordChar.Value;
        // A newline reports zero width and one scaled pixel height.
        if (c == '\n')
        {
            x = 0;
            y += Font.PixelHeight * Scale;
        }
        else
        {
            var l = Window == null
                ? Texture.GetChar(Font, c)
                : Texture.GetChar(Font, c, Window.Context);

            x = l.Size.X * Scale;
            y = l.Size.Y * Scale;
        }

        return new Vector2i((int)x, (int)y);
    }

    /// <summary>
    /// returns the Bearing of the char at the Index
    /// </summary>
    public virtual Vector2i GetBearingOfChar(int Index)
    {
        float x = 0;
        float y = 0;
        var c = PasswordChar == null ? Text[Index] : PasswordChar.Value;
        if (c == '\n')
        {
            x = 0;
            y += Font.PixelHeight * Scale;
        }
        else
        {
            var l = Window == null
                ? Texture.GetChar(Font, c)
                : Texture.GetChar(Font, c, Window.Context);
            x = l.Bearing.X * Scale;
            y = l.Bearing.Y * Scale;
        }

        return new Vector2i((int)x, (int)y);
    }

    public virtual string Text
    {
        get => text;
        set
        {
            // Null is stored as empty, so the later indexing never sees null.
            if (value == null)
                value = string.Empty;
            text = value;
            var b = new StringBuilder();
            text_Calculated = string.Empty;
            float mw = 0f;
            float y = 1;
            float cx = 0;
            // h2 is the lowest glyph bottom reached so far, measured from the text's top. h is h2
            // as it stood when the current line began. yh is the tallest bearing above the
            // baseline while h is still zero, normally on the first line.
            float h = 0, h2 = 0, yh = 0;
            for (var i = 0; i < Text.Length; i++)
            {
                var c = PasswordChar == null ? Text[i] : PasswordChar.Value;
                if (c == '\n')
                {
                    y++;
                    cx = 0;
                    h = h2;
                    b.Append(c);
                    continue;
                }

                var fc = Window == null
                    ? Texture.GetChar(Font, c)
                    : Texture.GetChar(Font, c, Window.Context);
                // Glyph bottom is the line's starting depth, plus one pixel-height line, plus the
                // part of the bitmap below the baseline (Size.Y - Bearing.Y).
                h2 = Math.Max(h2, h + (fc.Size.Y - fc.Bearing.Y) * Scale + Font.PixelHeight * Scale);
                if (h == 0 && yh < fc.Bearing.Y)
                    yh = fc.Bearing.Y;
                if (MaxSize != null && i > 0 && text[i - 1] == ' ')
                {
                    var t = 0;
                    var ccx = cx;
                    while (true)
                    {
                        if (t + i == Text.Length)
                            break;
                        if (text[t + i] == ' ')
                            break;

                        var cfc = Window == null
                            ? Texture.GetChar(Font, text[t + i])
                            : Texture.GetChar(Font, text[t + i], Window.Context);
                        ccx += (cfc.Advance >> 6) * Scale;
                        if (ccx > MaxSize.Value.X)
                        {
                            cx = 0;
                            y++;
                            b.Append('\n');
                            break;
                        }

                        t++;
                    }
                }

                b.Append(c);
                var w = fc.Size.X * Scale;
                var xPos = cx + fc.Bearing.X * Scale;
                cx += (fc.Advance >> 6) * Scale;
                if (xPos + w >= mw)
                    mw = xPos + w;
            }

            text_Calculated = b.ToString();

            Size = new Vector2i((int)mw, (int)(y * LineHeight) + (int)(y * Font.ExtraLinePixels));
            PostiveTrueHeight = (int)yh;
            // Example for one line at Scale 1 and PixelHeight 16, with a glyph of Size.Y 12 and
            // Bearing.Y 10: h2 = 2 + 16 = 18 and yh = 10, so TrueHeight = 18 - (16 - 10) = 12, the
            // ink height.
            TrueHeight = (int)(h2 - (Font.PixelHeight - yh));

            // The GL calls need this window's context current. A failure to make it current is
            // written to the console, and the redraw is still requested.
            if (Loaded && Window != null && Window.CanControleUpdate)
            {
                if (!Window.Context.IsCurrent)
                    try
                    {
                        Window.Context.MakeCurrent();
                        GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }

                TryDraw();
            }
        }
    }

    public int TrueHeight { get; protected set; }

    public int PostiveTrueHeight { get; protected set; }

    public virtual uint LineHeight
    {
        // Face line spacing scaled to pixels. PixelHeight 16, face Height 2400 and UnitsPerEM 2048
        // give 16 × 1.171875 = 18.75, truncated to 18 at Scale 1.
        get => (uint)(Font.PixelHeight * ((float)Font.CurrentFonts[0].Face.Height / Font.CurrentFonts[0].Face.UnitsPerEM) *
                      Scale);
    }

    public Shader Shader { get; set; }

    public FontInteraction Font { get; protected set; }

    public virtual Vector2i Distance { get; set; }

    public virtual Vector2i Location
    {
        get => loc_;
        set => SetLocation(value.X, value.Y);
    }

    public virtual void SetLocation(int xy)
    {
        SetLocation(xy, xy);
    }

    /// <summary>
    /// Stores the position relative to the parent. A parent redraw is requested only once the label
    /// is loaded into a window that allows updates, and afterwards the window's context is made
    /// current again if needed.
    /// </summary>
    public virtual void SetLocation(int x, int y)
    {
        loc_.X = x;
        loc_.Y = y;
        if (Window == null || Parent == null)
            return;
        if (Window.CanControleUpdate && Loaded)
        {
            Parent.TryDraw();
            if (!Window.Context.IsCurrent)
                Window.Context.MakeCurrent();
        }
    }

    public virtual void SetSize(int wh)
    {
        SetSize(wh, wh);
    }

    /// <summary>
    /// Writes the size directly, with no redraw or SizeChanged. The next Text or MaxSize assignment
    /// overwrites it.
    /// </summary>
    public virtual void SetSize(int w, int h)
    {
        _size.X = w;
        _size.Y = h;
    }

    public virtual Vector2i Size
    {
        get => _size;
        set => _size = value;
    }

    /// <summary>
    /// The index counts positions in text_Calculated, which may hold wrap breaks absent from Text.
    /// For "\nabc", index 3 lies at (18, 23) when 'a' and 'b' advance 9 each, LineHeight is 20 and
    /// ExtraLinePixels is 3.
    /// </summary>
    public virtual Vector2i GetCharLocation(int index)
    {
        float ly = 0, lx = 0;
        for (var i = 0; i < index; i++)
        {
            var c = PasswordChar == null ? text_Calculated[i] : PasswordChar.Value;
            if (c == '\n')
            {
                ly++;
                lx = 0;
                continue;
            }

            var fc = Window == null
                ? Texture.GetChar(Font, c)
                : Texture.GetChar(Font, c, Window.Context);
            lx += (fc.Advance >> 6) * Scale;
        }

        return new Vector2i((int)lx, (int)(ly * LineHeight) + (int)(ly * Font.ExtraLinePixels));
    }

    public virtual void SendKeyEvent(KeyboardKeyEventArgs KeyArgs) { }

    public virtual void SendClipEvent(string ClipString) { }

    public virtual void Clean()
    {
        // Lowers this context's label count but never below one. The GL buffers are not deleted.
        var t = GlobalBuffers[Window.Context];
        if (t.Item3 - 1 != 0)
            GlobalBuffers[Window.Context] = new Tuple<int, int, int>(t.Item1, t.Item2, t.Item3 - 1);
        Size = new Vector2i(0, 0);
        Window.MouseDown -= WindowOnMouseDown;
        Loaded = false;
        // Loaded is already false here, so hiding the label does not request a parent redraw.
        Visible = false;
    }

    public event Func<IRenderObject, Task> SizeChanged;
    /// <summary>
    /// A label never redraws alone; the request goes to the parent with the depth raised by one.
    /// </summary>
    public void TryDraw(int depth = 0)
    {
        if (Parent != null)
            Parent.TryDraw(depth + 1);
    }

    public bool BlockDraw { get; set; } = false;

    public bool IsVisible { get; private set; }

    public virtual void NotifiNotVisible()
    {
        IsVisible = false;
    }

    public virtual void Draw(int x, int y, int sx, int sy, int sw, int sh)
    {
        if (Visible && Loaded && Font != null)
        {
            if (!Window.Context.IsCurrent)
                Window.Context.MakeCurrent();
            Shader.Use();
            GL.Uniform4(Shader.GetUniformLocation("textColor"),
                new Color4(255, 255, 255, 255));
            GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
            GL.BlendFunc(0, BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            Shader.SetMatrixF4("projection", Window.WindowSizeMatrix);
            GL.BindVertexArray(VAO);
            // Rotates the whole label about its origin by the angle of DIR. The default (1, 0)
            // gives no rotation and (0, 1) gives a quarter turn.
            var rot = Matrix4.CreateRotationZ((float)Math.Atan2(DIR.Y, DIR.X));
            // The label's location plus the parent's window offset, with y pushed down one scaled
            // pixel height. This puts the shared quad, which spans y from -1 to 0, on the first
            // line's baseline.
            var transform =
                Matrix4.CreateTranslation(new Vector3(loc_.X + Parent.IntToWindow(0, false),
                    loc_.Y + Font.PixelHeight * Scale + Parent.IntToWindow(0, true), 0));
            float cx = 0;
            // With OpenTK's row-vector matrices, rot * transform rotates first and then
            // translates. The result is uploaded to uniform location 0.
            var FinalMatrix = rot * transform;
            GL.UniformMatrix4(0, false, ref FinalMatrix);
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
            var textureLocation = Shader.GetUniformLocation("u_texture");
            // The u_texture uniform's location value selects the active texture unit. Any value
            // outside 0 to 9 throws SwitchExpressionException.
            GL.ActiveTexture(textureLocation switch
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
                _ => throw new SwitchExpressionException(textureLocation)
            });

            float cy = 0;
            for (var i = 0; i < text_Calculated.Length; i++)
            {
                var c = PasswordChar == null ? text_Calculated[i] : PasswordChar.Value;
                var isNewLine = c == '\n';
                // Uncached glyphs are created on first draw. If no entry results, the character is
                // skipped without moving the pen.
                if (!_characters[Window.Context][Font].ContainsKey(c) && !isNewLine)
                    Texture.TextureForChar(Window.Context, Font, c, Shader);

                if (isNewLine)
                {
                    // Moves down by the same LineHeight plus ExtraLinePixels used by Size and
                    // GetCharLocation, so the drawn lines match the measured ones.
                    cy += LineHeight;
                    cy += Font.ExtraLinePixels;
                    cx = 0;
                }
                else if (_characters[Window.Context][Font].ContainsKey(c))
                {
                    var ch = _characters[Window.Context][Font][c];
                    var w = ch.Size.X * Scale;
                    var h = ch.Size.Y * Scale;
                    // The scale uniform sizes the quad, and offset shifts it right by the bearing
                    // and down by the part below the baseline. Example at Scale 1 with Size (8,
                    // 12), Bearing (1, 10) and Advance 576: scale is (8, 12), offset is (cx + 1,
                    // cy + 2), and the pen moves 9.
                    var xp = cx + ch.Bearing.X * Scale;
                    var yp = (ch.Size.Y - ch.Bearing.Y) * Scale;
                    yp += cy;
                    cx += (ch.Advance >> 6) * Scale;
                    GL.Uniform2(Shader.GetUniformLocation("scale"), w, h);
                    GL.Uniform2(Shader.GetUniformLocation("offset"), xp, yp);
                    ch.Texture.Use();

                    GL.DrawArrays(PrimitiveType.Triangles, 0, 6);
                }
            }
        }
    }

    public virtual void ForceDistanceUpdate() { }

    /// <summary>
    /// Gap between the label's right and bottom edges and the parent's. A parent 200 wide with the
    /// label at x 30 and 50 wide gives 120. A window uses its CS instead of Size.
    /// </summary>
    public virtual void ForceDistanceUpdate(IParent parent)
    {
        if (parent is IWindow win)
            Distance = new Vector2i(win.CS.X - Size.X - Location.X,
                win.CS.Y - Size.Y - Location.Y);
        else
            Distance = new Vector2i(parent.Size.X - Size.X - Location.X, parent.Size.Y - Size.Y - Location.Y);
    }

    public IWindow Window { get; protected set; }
    public bool IgnoreHover { get; set; }
    public bool AllowHoverFromBehind { get; set; } = false;

    public event Func<IRenderObject, string[], Task> FilesDroped;

    public void SendFilesEvent(string[] Files)
    {
        if (FilesDroped != null)
            FilesDroped.Invoke(this, Files);
    }

    public virtual void LoadToParent(IParent parent, IWindow win)
    {
        // An early return keeps a second call from adding another MouseDown handler and raising
        // the buffer count again.
        if (Loaded)
            return;

        if (!_characters.ContainsKey(win.Context))
            _characters.Add(win.Context, new Dictionary<FontInteraction, Dictionary<uint, Character>>());
        if (!_characters[win.Context].ContainsKey(Font))
            _characters[win.Context].Add(Font, new Dictionary<uint, Character>());

        // Falls back to this context's default text shader.
        if (Shader == null)
            Shader = Label.DefaultTextShader[win.Context];

        Parent = parent;
        Window = win;

        Window.MouseDown += WindowOnMouseDown;

        if (!win.Context.IsCurrent)
            win.Context.MakeCurrent();
        GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
        GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
        if (!GlobalBuffers.ContainsKey(win.Context))
        {
            // Two triangles forming a unit square, each vertex stored as x, y, u, v. x spans 0 to
            // 1 and y spans -1 to 0, with v 0 on the y = -1 row.
            var vertices = new float[]
            {
                0f, -1f, 0f, 0f,
                0f, 0f, 0f, 1f,
                1f, 0f, 1f, 1f,
                0f, -1f, 0f, 0f,
                1f, 0f, 1f, 1f,
                1f, -1f, 1f, 0f
            };

            var VBO = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, VBO);
            GL.BufferData(BufferTarget.ArrayBuffer, 6 * 4 * sizeof(float), vertices,
                BufferUsageHint.StaticDraw);

            var VAO = GL.GenVertexArray();
            GL.BindVertexArray(VAO);
            GL.EnableVertexAttribArray(0);
            // The stride is four floats. Attribute 0 reads the position pair and attribute 1 reads
            // the texture pair two floats in.
            GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, false, 4 * sizeof(float),
                0 * sizeof(float));
            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, 4 * sizeof(float),
                2 * sizeof(float));

            // The count starts at zero and is incremented just below, including for the label that
            // created the buffers.
            GlobalBuffers.Add(win.Context, new Tuple<int, int, int>(VBO, VAO, 0));
        }

        var tp1 = GlobalBuffers[win.Context];
        VBO = tp1.Item1;
        VAO = tp1.Item2;
        GlobalBuffers[win.Context] = new Tuple<int, int, int>(VBO, VAO, tp1.Item3 + 1);
        GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
        GL.BindVertexArray(0);
        Loaded = true;
        // These self-assignments rerun layout with this window's glyph metrics and request
        // redraws, now that Loaded is true.
        Text = Text;
        Location = Location;
        // Only the zero default Distance is replaced; a preset value is kept.
        if (Distance.X == 0 && Distance.Y == 0)
            ForceDistanceUpdate(Parent);
        if (WindowLoaded != null)
            WindowLoaded.Invoke(this);
    }

    private void WindowOnMouseDown(MouseButtonEventArgs obj)
    {
        // A left click inside goes to every sub-hit-box under the mouse. Clicked fires only when
        // none took the click. The handlers' Tasks are not awaited.
        if (MouseInside && obj.Button == MouseButton.Left)
        {
            var s = true;
            if (SubHitBoxes.Count > 0)
                foreach (var h in SubHitBoxes)
                    if (h.MouseInside)
                    {
                        h.SendClick();
                        s = false;
                    }

            if (s && Clicked != null)
                Clicked.Invoke(this);
        }

        // A right click opens the menu only when this label is the hovering control. Any other
        // button closes an open menu, wherever the click landed.
        if (MouseInside && obj.Button == MouseButton.Right)
            if (ContextMenu != null && Window.HoveringControl == this)
                ContextMenu.ShowContext(Window);
        if (obj.Button != MouseButton.Right && ContextMenu != null && ContextMenu.Visible)
            ContextMenu.HideContext(Window);
    }

    public virtual bool MouseInside
    {
        get => mi;
        set
        {
            // The flag changes only when the value agrees with the hover target: true while this
            // label is HoveringControl, false while it is not. Each accepted set fires MouseEnter
            // or MouseLeave, even if the flag already held that value.
            if (Window == null)
                return;
            if (Window.HoveringControl == this && value)
            {
                mi = value;
                if (MouseEnter != null)
                    MouseEnter.Invoke(this);
            }

            if (Window.HoveringControl != this && !value)
            {
                mi = value;
                if (MouseLeave != null)
                    MouseLeave.Invoke(this);
            }
        }
    }

    public event Func<IRenderObject, Task> Clicked;

    public event Func<IRenderObject, Task> WindowLoaded;

    public event Func<IRenderObject, Task> MouseEnter;

    public event Func<IRenderObject, Task> MouseLeave;

    public object Tag { get; set; }
    protected bool mi = false;

    protected virtual void InvokeWindowLoaded()
    {
        if (WindowLoaded != null)
            WindowLoaded.Invoke(this);
    }

    private bool l = false;

    public bool Loaded
    {
        get => l;
        protected set => l = value;
    }
}
