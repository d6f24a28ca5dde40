// Replacement for OpenTK.Windowing.GraphicsLibraryFramework (OpenTK is not served here): Debian's GLFW 3.3
// (libglfw.so.3) called through P/Invoke. Keys and MouseButton keep GLFW's codes.
using System;
using System.Runtime.InteropServices;

namespace OpenTK.Windowing.GraphicsLibraryFramework
{
    /// <summary>
    /// Only these keys are named, with GLFW's codes as in OpenTK, whose Keys enum names the full
    /// GLFW key set.
    /// </summary>
    public enum Keys
    {
        V = 86, Backspace = 259, Insert = 260, Delete = 261, Right = 262, Left = 263, Down = 264, Up = 265,
        PageUp = 266, PageDown = 267, Home = 268, End = 269, CapsLock = 280, F11 = 300,
        LeftSuper = 343, RightSuper = 347, Menu = 348
    }

    /// <summary>
    /// Only three buttons are named; OpenTK's MouseButton also names Button1 to Button8.
    /// </summary>
    public enum MouseButton { Left = 0, Right = 1, Middle = 2 }

    /// <summary>
    /// Only five hints are named, each with GLFW's value, while OpenTK's enum covers every boolean
    /// hint.
    /// </summary>
    public enum WindowHintBool { Focused = 0x20001, Resizable = 0x20003, Visible = 0x20004, Decorated = 0x20005, AutoIconify = 0x20006 }

    /// <summary>
    /// Only PollEvents, RestoreWindow and WindowHint are public, whereas OpenTK's GLFW class
    /// exposes the whole GLFW API; the imports below are internal.
    /// </summary>
    public static class GLFW
    {
        private const string Lib = "libglfw.so.3";

        /// <summary>Processes pending window events, raising each window's events from GLFW's callbacks.</summary>
        public static void PollEvents() => Desktop.NativeWindow.AfterEvents(() => glfwPollEvents());

        /// <summary>
        /// Takes the window as a nint, where OpenTK's GLFW.RestoreWindow takes a Window pointer.
        /// </summary>
        public static void RestoreWindow(nint window) => glfwRestoreWindow(window);

        public static void WindowHint(WindowHintBool hint, bool value) => glfwWindowHint((int)hint, value ? 1 : 0);

        [StructLayout(LayoutKind.Sequential)]
        internal struct VideoMode { public int Width, Height, Red, Green, Blue, RefreshRate; }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void PosCallback(nint w, double x, double y);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void ButtonCallback(nint w, int button, int action, int mods);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void KeyCallback(nint w, int key, int scancode, int action, int mods);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void CharCallback(nint w, uint codepoint);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void DropCallback(nint w, int count, nint paths);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void SizeCallback(nint w, int width, int height);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void WindowCallback(nint w);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void FocusCallback(nint w, int focused);

        [DllImport(Lib)] internal static extern int glfwInit();
        [DllImport(Lib)] internal static extern void glfwWindowHint(int hint, int value);
        [DllImport(Lib)] internal static extern nint glfwCreateWindow(int width, int height, [MarshalAs(UnmanagedType.LPUTF8Str)] string title, nint monitor, nint share);
        [DllImport(Lib)] internal static extern void glfwDestroyWindow(nint window);
        [DllImport(Lib)] internal static extern void glfwMakeContextCurrent(nint window);
        [DllImport(Lib)] internal static extern nint glfwGetCurrentContext();
        [DllImport(Lib)] internal static extern void glfwSwapBuffers(nint window);
        [DllImport(Lib)] internal static extern nint glfwGetProcAddress([MarshalAs(UnmanagedType.LPUTF8Str)] string name);
        [DllImport(Lib)] internal static extern void glfwPollEvents();
        [DllImport(Lib)] internal static extern void glfwWaitEventsTimeout(double timeout);
        [DllImport(Lib)] internal static extern int glfwWindowShouldClose(nint window);
        [DllImport(Lib)] internal static extern void glfwSetWindowShouldClose(nint window, int value);
        [DllImport(Lib)] internal static extern void glfwGetWindowSize(nint window, out int width, out int height);
        [DllImport(Lib)] internal static extern void glfwSetWindowSize(nint window, int width, int height);
        [DllImport(Lib)] internal static extern void glfwGetWindowPos(nint window, out int x, out int y);
        [DllImport(Lib)] internal static extern void glfwSetWindowPos(nint window, int x, int y);
        [DllImport(Lib)] internal static extern void glfwSetWindowTitle(nint window, [MarshalAs(UnmanagedType.LPUTF8Str)] string title);
        [DllImport(Lib)] internal static extern void glfwShowWindow(nint window);
        [DllImport(Lib)] internal static extern void glfwHideWindow(nint window);
        [DllImport(Lib)] internal static extern void glfwFocusWindow(nint window);
        [DllImport(Lib)] internal static extern void glfwRestoreWindow(nint window);
        [DllImport(Lib)] internal static extern void glfwIconifyWindow(nint window);
        [DllImport(Lib)] internal static extern void glfwMaximizeWindow(nint window);
        [DllImport(Lib)] internal static extern int glfwGetWindowAttrib(nint window, int attrib);
        [DllImport(Lib)] internal static extern void glfwSetWindowAttrib(nint window, int attrib, int value);
        [DllImport(Lib)] internal static extern nint glfwGetPrimaryMonitor();
        [DllImport(Lib)] internal static extern nint glfwGetMonitors(out int count);
        [DllImport(Lib)] internal static extern void glfwGetMonitorWorkarea(nint monitor, out int x, out int y, out int width, out int height);
        [DllImport(Lib)] internal static extern nint glfwGetVideoMode(nint monitor);
        [DllImport(Lib)] internal static extern nint glfwGetWindowMonitor(nint window);
        [DllImport(Lib)] internal static extern void glfwSetWindowMonitor(nint window, nint monitor, int x, int y, int width, int height, int refreshRate);
        [DllImport(Lib)] internal static extern nint glfwCreateStandardCursor(int shape);
        [DllImport(Lib)] internal static extern void glfwSetCursor(nint window, nint cursor);
        [DllImport(Lib)] internal static extern void glfwGetCursorPos(nint window, out double x, out double y);
        [DllImport(Lib)] internal static extern void glfwSetCursorPos(nint window, double x, double y);
        [DllImport(Lib)] internal static extern nint glfwGetClipboardString(nint window);
        [DllImport(Lib)] internal static extern void glfwSetClipboardString(nint window, [MarshalAs(UnmanagedType.LPUTF8Str)] string text);
        [DllImport(Lib)] internal static extern nint glfwSetCursorPosCallback(nint window, PosCallback cb);
        [DllImport(Lib)] internal static extern nint glfwSetScrollCallback(nint window, PosCallback cb);
        [DllImport(Lib)] internal static extern nint glfwSetMouseButtonCallback(nint window, ButtonCallback cb);
        [DllImport(Lib)] internal static extern nint glfwSetKeyCallback(nint window, KeyCallback cb);
        [DllImport(Lib)] internal static extern nint glfwSetCharCallback(nint window, CharCallback cb);
        [DllImport(Lib)] internal static extern nint glfwSetDropCallback(nint window, DropCallback cb);
        [DllImport(Lib)] internal static extern nint glfwSetWindowSizeCallback(nint window, SizeCallback cb);
        [DllImport(Lib)] internal static extern nint glfwSetWindowCloseCallback(nint window, WindowCallback cb);
        [DllImport(Lib)] internal static extern nint glfwSetWindowFocusCallback(nint window, FocusCallback cb);
    }
}
