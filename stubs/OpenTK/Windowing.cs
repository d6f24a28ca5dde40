// Replacement for OpenTK.Windowing.Common and .Common.Input (OpenTK is not served here): the event arguments,
// states and cursors that GraphicsManager uses; NativeWindow raises them from GLFW's callbacks.
using System;
using OpenTK.Mathematics;
using OpenTK.Windowing.GraphicsLibraryFramework;

namespace OpenTK.Windowing.Common
{
    public enum WindowState { Normal, Minimized, Maximized, Fullscreen }

    public enum WindowBorder { Resizable, Fixed, Hidden }

    [Flags]
    public enum KeyModifiers { Shift = 1, Control = 2, Alt = 4, Super = 8 }

    public interface IGraphicsContext
    {
        bool IsCurrent { get; }
        void MakeCurrent();
        void SwapBuffers();
    }

    public readonly struct MouseButtonEventArgs
    {
        public MouseButtonEventArgs(MouseButton button) => Button = button;
        public MouseButton Button { get; }
    }

    public readonly struct MouseMoveEventArgs
    {
        public MouseMoveEventArgs(float x, float y) { X = x; Y = y; }
        public float X { get; }
        public float Y { get; }
    }

    public readonly struct MouseWheelEventArgs
    {
        public MouseWheelEventArgs(float offsetX, float offsetY) { OffsetX = offsetX; OffsetY = offsetY; }
        public float OffsetX { get; }
        public float OffsetY { get; }
    }

    /// <summary>
    /// Carries only the key and modifiers, while OpenTK's also has the scan code, a repeat flag and
    /// Shift, Alt and Command.
    /// </summary>
    public readonly struct KeyboardKeyEventArgs
    {
        public KeyboardKeyEventArgs(Keys key, KeyModifiers modifiers) { Key = key; Modifiers = modifiers; }
        public Keys Key { get; }
        public KeyModifiers Modifiers { get; }
        public bool Control => (Modifiers & KeyModifiers.Control) != 0;
    }

    public readonly struct TextInputEventArgs
    {
        public TextInputEventArgs(int unicode) => Unicode = unicode;
        public int Unicode { get; }
        public string AsString => char.ConvertFromUtf32(Unicode);
    }

    public readonly struct FileDropEventArgs
    {
        public FileDropEventArgs(string[] fileNames) => FileNames = fileNames;
        public string[] FileNames { get; }
    }

    public readonly struct ResizeEventArgs
    {
        public ResizeEventArgs(Vector2i size) => Size = size;
        public Vector2i Size { get; }
        public int Width => Size.X;
        public int Height => Size.Y;
    }

    public readonly struct FocusedChangedEventArgs
    {
        public FocusedChangedEventArgs(bool isFocused) => IsFocused = isFocused;
        public bool IsFocused { get; }
    }

    public readonly struct FrameEventArgs
    {
        public FrameEventArgs(double time) => Time = time;
        public double Time { get; }
    }
}

namespace OpenTK.Windowing.Common.Input
{
    /// <summary>A standard cursor shape of GLFW's.</summary>
    public class MouseCursor
    {
        private MouseCursor(int shape) => Shape = shape;
        internal int Shape { get; }
        /// <summary>
        /// Only Default and IBeam exist, while OpenTK's MouseCursor offers the other standard
        /// shapes and cursors made from images.
        /// </summary>
        public static MouseCursor Default { get; } = new(0);
        public static MouseCursor IBeam { get; } = new(0x36002);
    }
}
