/*
 * Wraps a SharpFont Face loaded through one shared static Library. Its factories build it from a
 * file path, from the whole contents of a memory stream, or from a byte array. Each reads face
 * index 0 and throws ArgumentNullException on null input.
 */
using SharpFont;

namespace GraphicsManager.Objects.Core;
public class Font
{
    public Face Face { get; private set; }

    private Font(){}

    internal static Font MakeFontFromFile(string Font)
    {
        try
        {
            if (Font == null)
            {
                throw new ArgumentNullException(nameof(Font));
            }
            return new Font() { Face = new(lib, Font, 0) };
        }
        catch (Exception e)
        {
            // The error is written to the console and then rethrown, so callers still receive it.
            Console.WriteLine(e);
            throw;
        }
    }

    internal static Font MakeFontFromStream(MemoryStream Font)
    {
        if (Font == null)
        {
            throw new ArgumentNullException(nameof(Font));
        }
        return new Font() { Face = new(lib, Font.ToArray(), 0) };
    }

    internal static Font MakeFontFromByteArray(byte[] Font)
    {
        if (Font == null)
        {
            throw new ArgumentNullException(nameof(Font));
        }
        return new Font() { Face = new(lib, Font, 0) };
    }

    internal static Library lib = new();
}
