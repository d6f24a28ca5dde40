/*
 * Turns font glyphs into OpenGL textures. Load picks the first font in the interaction whose face
 * has the char, renders the glyph with FreeType through SharpFont and returns its metrics with the
 * bitmap. TextureForChar uploads that bitmap through Create as a one-channel texture and stores
 * the result in LabelBase._characters per context, interaction and char. GetChar reads that cache
 * or loads metrics only. Use binds a texture to its unit before drawing.
 */
using GraphicsManager.Structs;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Desktop;
using SharpFont;

namespace GraphicsManager.Objects.Core;

public class Texture
{
    /// <summary>
    /// One shader per GLFW context, static so all textures share it.
    /// </summary>
    public static readonly Dictionary<IGLFWGraphicsContext, Shader> TextureShader = new();

    private readonly int handle;
    public Vector2i? RawSize { get; private set; }
    public Vector2 MaxText { get; } = new(1, 1);

    /// <summary>
    /// the vertex attribute of the texture coordinates
    /// </summary>
    public int Location { get; } = 1;

    private TextureUnit unit = TextureUnit.Texture0;

    private Texture(int handle) => this.handle = handle;

    internal static Texture Create(int width, int height, PixelInternalFormat internalFormat, PixelFormat format, byte[] pixels, TextureUnit unit = TextureUnit.Texture0)
    {
        var t = new Texture(GL.GenTexture()) { RawSize = new Vector2i(width, height), unit = unit };
        t.Use();
        // Rows of an R8 glyph bitmap are exactly width bytes long, often not a multiple of 4, so
        // unpacking must not assume 4-byte row padding.
        GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
        GL.TexImage2D(TextureTarget.Texture2D, 0, internalFormat, width, height, 0, format, PixelType.UnsignedByte, pixels);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMinFilter.Linear);
        return t;
    }

    public void Use()
    {
        GL.ActiveTexture(unit);
        GL.BindTexture(TextureTarget.Texture2D, handle);
    }

    /// <summary>
    /// the metrics of a glyph at the font's pixel height, from the first font that has it
    /// </summary>
    public static Character GetChar(FontInteraction interaction, char character) => Load(interaction, character, LoadFlags.Render).Item1;

    public static Character GetChar(FontInteraction interaction, char character, IGLFWGraphicsContext context)
    {
        // Three-level cache: context, then interaction, then char; any miss loads the metrics
        // again without storing them.
        if (LabelBase._characters.TryGetValue(context, out var f) && f.TryGetValue(interaction, out var c) && c.TryGetValue(character, out var ch))
            return ch;
        return GetChar(interaction, character);
    }

    /// <summary>
    /// makes the glyph's texture and keeps it for the context; a glyph that no font has is drawn only where the window shows missing chars
    /// </summary>
    public static Character TextureForChar(IGLFWGraphicsContext context, FontInteraction interaction, char character, Shader shader)
    {
        var (ch, bitmap) = Load(interaction, character, LoadFlags.Render);
        if (ch.Bad && !TextureManager.GetTextureManager(context, null).Window.ShowMissingChar)
            return ch;
        // The bitmap belongs to the face's glyph slot, which the next LoadGlyph on that face
        // overwrites, so it is uploaded here before anything else is loaded.
        ch.Texture = Create(bitmap.Width, bitmap.Rows, PixelInternalFormat.R8, PixelFormat.Red, bitmap.BufferData,
            TextureUnit.Texture0 + shader.GetUniformLocation("u_texture"));
        // The indexer expects the context and interaction dictionaries to exist already; a missing
        // level throws KeyNotFoundException.
        LabelBase._characters[context][interaction][character] = ch;
        return ch;
    }

    private static (Character, FTBitmap) Load(FontInteraction interaction, char character, LoadFlags flags)
    {
        Font font = null;
        uint index = 0;
        foreach (var f in interaction.CurrentFonts)
        {
            // FreeType gives index 0 for a char a face lacks; index keeps the last font's result,
            // so it is still 0 when no font has the char.
            if (f == null || (index = f.Face.GetCharIndex(character)) == 0)
                continue;
            font = f;
            break;
        }
        // Falls back to the first non-null font, which then renders its missing-glyph shape at
        // index 0; First throws if every font is null.
        font ??= interaction.CurrentFonts.First(f => f != null);
        var face = font.Face;
        // A width of 0 tells FreeType to use the same size as the height.
        face.SetPixelSizes(0, interaction.PixelHeight);
        face.LoadGlyph(index, flags, LoadTarget.Normal);
        var g = face.Glyph;
        return (new Character
        {
            Size = new Vector2(g.Bitmap.Width, g.Bitmap.Rows),
            Bearing = new Vector2(g.BitmapLeft, g.BitmapTop),
            Advance = g.Advance.X,
            Bad = index == 0
        }, g.Bitmap);
    }
}
