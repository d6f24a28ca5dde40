/*
 * Holds one glyph's drawing data (texture, size, bearing and advances), stored per code point in
 * each context's character cache.
 */
using OpenTK.Mathematics;
using GraphicsManager.Objects.Core;

namespace GraphicsManager.Structs
{
    public struct Character
    {
        public Texture Texture { get; set; }
        public Vector2 Size { get; set; }
        public bool Bad { get; set; }
        public Vector2 Bearing { get; set; }
        public int Advance { get; set; }
        public double AdvanceY { get; set; }
    }
}
