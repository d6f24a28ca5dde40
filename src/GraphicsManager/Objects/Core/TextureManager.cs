/*
 * Keeps one TextureManager for each context object in a static map. Later calls with the same
 * context return the first instance and ignore their window argument. AddTexture makes that
 * context current, decodes the stream to RGBA bytes with StbImageSharp and hands the bytes to
 * Texture.Create.
 */
using GraphicsManager.Interfaces;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Windowing.Desktop;
using StbImageSharp;

namespace GraphicsManager.Objects.Core;

/// <summary>
/// Makes textures for one OpenGL context
/// </summary>
public class TextureManager
{
    private static readonly Dictionary<IGLFWGraphicsContext, TextureManager> managers = new();

    public IGLFWGraphicsContext Context { get; }
    public IWindow Window { get; }

    private TextureManager(IGLFWGraphicsContext context, IWindow window)
    {
        Context = context;
        Window = window;
    }

    public static TextureManager GetTextureManager(IGLFWGraphicsContext context, IWindow window)
    {
        if (!managers.TryGetValue(context, out var manager))
            managers.Add(context, manager = new TextureManager(context, window));
        return manager;
    }

    /// <summary>
    /// decodes an image (PNG, JPEG, BMP, ...) into a texture whose coordinate (0,0) is the image's bottom-left
    /// </summary>
    public Texture AddTexture(Stream image)
    {
        if (!Context.IsCurrent)
            Context.MakeCurrent();
        // StbImageSharp holds the flip setting statically, so it is set again on each call.
        StbImage.stbi_set_flip_vertically_on_load(1);
        var result = ImageResult.FromStream(image, ColorComponents.RedGreenBlueAlpha);
        return Texture.Create(result.Width, result.Height, PixelInternalFormat.Rgba, PixelFormat.Rgba, result.Data);
    }
}
