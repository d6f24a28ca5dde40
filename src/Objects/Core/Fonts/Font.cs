/*
 * Wraps a SharpFont Face loaded from a file path, a memory stream's bytes or a byte array, always
 * as face index 0, with every face sharing the one static Library. The private constructor means
 * instances come only from the three factory methods, each of which rejects a null argument.
 */
using System;
using System.IO;
using SharpFont;

namespace GraphicsManager.Objects.Core.Fonts
{
    /// <summary>
    /// Internal Font class
    /// </summary>
    public class Font
    {
        internal static Library lib = new();
        
        public Face Face { get; private set; }

        private Font() { }

        internal static Font MakeFontFromFile(string Font)
        {
            try
            {
                if (Font == null) throw new ArgumentNullException(nameof(Font));
                return new Font { Face = new(lib, Font, 0) };
            }
            catch (Exception e)
            {
                // Writes the exception to the console and then rethrows it, so callers still see
                // the failure; only the file-path factory logs this way.
                Console.WriteLine(e);
                throw;
            }
        }
        
        internal static Font MakeFontFromStream(MemoryStream Font)
        {
            if (Font == null) throw new ArgumentNullException(nameof(Font));
            return new Font { Face = new(lib, Font.ToArray(), 0) };
        }
        
        internal static Font MakeFontFromByteArray(byte[] Font)
        {
            if (Font == null) throw new ArgumentNullException(nameof(Font));

            var f = new Font();
            f.Face = new Face(lib, Font, 0);
            return f;
        }
    }
}
