// Replacement for SharpFont (not served here): the FreeType-style members that GraphicsManager calls to measure
// and rasterise glyphs, handed on to StbTrueTypeSharp.
using System;
using System.IO;
using System.Runtime.InteropServices;
using StbTrueTypeSharp;
using static StbTrueTypeSharp.StbTrueType;

namespace SharpFont
{
    public enum LoadFlags { Default = 0, Render = 4 }

    public enum LoadTarget { Normal = 0 }

    public class Library
    {
    }

    public class FTBitmap
    {
        public int Width { get; internal set; }
        public int Rows { get; internal set; }
        /// <summary>One byte of coverage a pixel, row after row from the top.</summary>
        public byte[] BufferData { get; internal set; } = [];
    }

    public struct FTVector26Dot6
    {
        /// <summary>In 1/64 pixel.</summary>
        public int X;
    }

    public class GlyphSlot
    {
        public FTBitmap Bitmap { get; } = new();
        public int BitmapLeft { get; internal set; }
        public int BitmapTop { get; internal set; }
        public FTVector26Dot6 Advance;
    }

    public unsafe class Face
    {
        private readonly stbtt_fontinfo info = new();
        private readonly nint data;
        private float scale;

        public Face(Library library, string path, int faceIndex) : this(library, File.ReadAllBytes(path), faceIndex)
        {
        }

        public Face(Library library, byte[] file, int faceIndex)
        {
            data = Marshal.AllocHGlobal(file.Length);
            Marshal.Copy(file, 0, data, file.Length);
            int offset = stbtt_GetFontOffsetForIndex((byte*)data, faceIndex);
            if (offset < 0 || stbtt_InitFont(info, (byte*)data, offset) == 0)
                throw new InvalidDataException("not a TrueType or OpenType font");
            int ascent, descent, lineGap;
            stbtt_GetFontVMetrics(info, &ascent, &descent, &lineGap);
            Height = (short)(ascent - descent + lineGap);
            UnitsPerEM = (ushort)Math.Round(1 / stbtt_ScaleForMappingEmToPixels(info, 1));
        }

        /// <summary>The distance between two baselines, in font units.</summary>
        public short Height { get; }

        public ushort UnitsPerEM { get; }

        public GlyphSlot Glyph { get; } = new();

        /// <summary>Sets the size of the em square in pixels.</summary>
        public void SetPixelSizes(uint width, uint height) => scale = stbtt_ScaleForMappingEmToPixels(info, height);

        /// <summary>The glyph index for a character; 0 (the missing glyph) where the font has none.</summary>
        public uint GetCharIndex(uint charCode) => (uint)stbtt_FindGlyphIndex(info, (int)charCode);

        public void LoadChar(uint charCode, LoadFlags flags, LoadTarget target) => LoadGlyph(GetCharIndex(charCode), flags, target);

        public void LoadGlyph(uint glyphIndex, LoadFlags flags, LoadTarget target)
        {
            int advance, lsb, x0, y0, x1, y1;
            stbtt_GetGlyphHMetrics(info, (int)glyphIndex, &advance, &lsb);
            stbtt_GetGlyphBitmapBox(info, (int)glyphIndex, scale, scale, &x0, &y0, &x1, &y1);
            Glyph.Advance.X = (int)Math.Round(advance * scale * 64);
            Glyph.BitmapLeft = x0;
            Glyph.BitmapTop = -y0;
            Glyph.Bitmap.Width = x1 - x0;
            Glyph.Bitmap.Rows = y1 - y0;
            Glyph.Bitmap.BufferData = new byte[Glyph.Bitmap.Width * Glyph.Bitmap.Rows];
            // Without Render the stub still sizes the bitmap from the glyph's box, with zero
            // coverage, whereas FreeType leaves an unrendered glyph as an outline with no bitmap.
            // The LoadTarget argument is ignored.
            if ((flags & LoadFlags.Render) == 0 || Glyph.Bitmap.BufferData.Length == 0) return;
            fixed (byte* p = Glyph.Bitmap.BufferData)
                stbtt_MakeGlyphBitmap(info, p, Glyph.Bitmap.Width, Glyph.Bitmap.Rows, Glyph.Bitmap.Width, scale, scale, (int)glyphIndex);
        }
    }
}
