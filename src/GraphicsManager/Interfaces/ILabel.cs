/*
 * A render object with settable text, a read-only font and an optional password char.
 */
using GraphicsManager.Objects.Core;

namespace GraphicsManager.Interfaces
{
    public interface ILabel : IRenderObject
    {
        public string Text { get; set; }
        public FontInteraction Font { get; }
        public char? PasswordChar { get; set; }
    }
}
