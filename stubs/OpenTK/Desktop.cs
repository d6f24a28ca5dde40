// Replacement for OpenTK.Windowing.Desktop (OpenTK is not served here): a real window and OpenGL context made by
// GLFW 3.3. Input, size, focus and close reach the window through GLFW's callbacks while events are processed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Common.Input;
using OpenTK.Windowing.GraphicsLibraryFramework;
using static OpenTK.Windowing.GraphicsLibraryFramework.GLFW;

namespace OpenTK.Windowing.Desktop
{
    public interface IGLFWGraphicsContext : IGraphicsContext
    {
    }

    internal class GLFWGraphicsContext : IGLFWGraphicsContext
    {
        internal readonly nint Window;
        internal GLFWGraphicsContext(nint window) => Window = window;
        public bool IsCurrent => glfwGetCurrentContext() == Window;
        public void MakeCurrent() => glfwMakeContextCurrent(Window);
        public void SwapBuffers() => glfwSwapBuffers(Window);
    }

    public class NativeWindowSettings
    {
        /// <summary>
        /// The stub's default title is GraphicsManager, unlike OpenTK, whose default is "OpenTK
        /// Window".
        /// </summary>
        public string Title { get; set; } = "GraphicsManager";
        public Vector2i Size { get; set; } = new(640, 360);
        public WindowBorder WindowBorder { get; set; } = WindowBorder.Resizable;
        public bool StartVisible { get; set; } = true;
        public bool StartFocused { get; set; } = true;
        public Version APIVersion { get; set; } = new(3, 3);
        public IGLFWGraphicsContext SharedContext { get; set; }
    }

    /// <summary>
    /// This holds no settings in the stub, while OpenTK's GameWindowSettings carries the update
    /// frequency; the GameWindow constructor ignores it.
    /// </summary>
    public class GameWindowSettings
    {
    }

    public class MonitorInfo
    {
        /// <summary>The monitor's work area in screen coordinates.</summary>
        public Box2i ClientArea { get; internal init; }
    }

    public static class Monitors
    {
        public static unsafe List<MonitorInfo> GetMonitors()
        {
            NativeWindow.Init();
            var list = new List<MonitorInfo>();
            nint* monitors = (nint*)glfwGetMonitors(out int count);
            for (int i = 0; i < count; i++)
            {
                glfwGetMonitorWorkarea(monitors[i], out int x, out int y, out int w, out int h);
                list.Add(new MonitorInfo { ClientArea = new Box2i(x, y, x + w, y + h) });
            }
            return list;
        }
    }

    public class NativeWindow : IDisposable
    {
        private static readonly Dictionary<nint, NativeWindow> windows = new();
        private static readonly List<NativeWindow> sizeNotReported = new();
        private static readonly Dictionary<int, nint> cursors = new();
        private static ExceptionDispatchInfo failure;
        private static bool initialised;

        private static readonly PosCallback onPos = (w, x, y) => Raise(w, n => n.MouseMove?.Invoke(new MouseMoveEventArgs((float)x, (float)y)));
        private static readonly PosCallback onScroll = (w, x, y) => Raise(w, n => n.MouseWheel?.Invoke(new MouseWheelEventArgs((float)x, (float)y)));
        private static readonly ButtonCallback onButton = (w, b, action, mods) => Raise(w, n =>
        {
            var e = new MouseButtonEventArgs((MouseButton)b);
            if (action == 1) n.MouseDown?.Invoke(e); else n.MouseUp?.Invoke(e);
        });
        private static readonly KeyCallback onKey = (w, key, scancode, action, mods) => Raise(w, n =>
        {
            if (action != 0) n.KeyDown?.Invoke(new KeyboardKeyEventArgs((Keys)key, (KeyModifiers)mods));
        });
        private static readonly CharCallback onChar = (w, c) => Raise(w, n => n.TextInput?.Invoke(new TextInputEventArgs((int)c)));
        private static readonly DropCallback onDrop = (w, count, paths) => Raise(w, n =>
        {
            var names = new string[count];
            for (int i = 0; i < count; i++)
                names[i] = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(paths, i * IntPtr.Size));
            n.FileDrop?.Invoke(new FileDropEventArgs(names));
        });
        private static readonly SizeCallback onSize = (w, width, height) => Raise(w, n => n.OnResize(new ResizeEventArgs(new Vector2i(width, height))));
        private static readonly WindowCallback onClose = w => Raise(w, n => n.Close());
        // X reports focus that only follows the pointer as well; a window hears of a change of its own focus only
        private static readonly FocusCallback onFocus = (w, f) => Raise(w, n =>
        {
            if (n.focused == (f != 0)) return;
            n.focused = f != 0;
            n.OnFocusedChanged(new FocusedChangedEventArgs(n.focused));
        });

        private readonly GLFWGraphicsContext context;
        private bool focused;
        private string title;
        private WindowBorder border;
        private MouseCursor cursor = MouseCursor.Default;
        private Vector2i windowedLocation, windowedSize;

        internal static void Init()
        {
            if (initialised) return;
            if (glfwInit() == 0) throw new InvalidOperationException("GLFW could not be initialised (is there a display?)");
            initialised = true;
        }

        public NativeWindow(NativeWindowSettings settings)
        {
            Init();
            glfwWindowHint(0x22002, settings.APIVersion.Major);
            glfwWindowHint(0x22003, settings.APIVersion.Minor);
            glfwWindowHint(0x22008, 0x32001); // core profile
            glfwWindowHint(0x22006, 1); // forward compatible
            glfwWindowHint((int)WindowHintBool.Visible, settings.StartVisible ? 1 : 0);
            glfwWindowHint((int)WindowHintBool.Focused, settings.StartFocused ? 1 : 0);
            glfwWindowHint(0x2000C, settings.StartFocused ? 1 : 0); // focus on show
            glfwWindowHint((int)WindowHintBool.Decorated, settings.WindowBorder == WindowBorder.Hidden ? 0 : 1);
            glfwWindowHint((int)WindowHintBool.Resizable, settings.WindowBorder == WindowBorder.Resizable ? 1 : 0);
            var share = settings.SharedContext is GLFWGraphicsContext s ? s.Window : 0;
            WindowPtr = glfwCreateWindow(settings.Size.X, settings.Size.Y, settings.Title, 0, share);
            if (WindowPtr == 0) throw new InvalidOperationException("GLFW could not create the window");
            title = settings.Title;
            border = settings.WindowBorder;
            context = new GLFWGraphicsContext(WindowPtr);
            windows[WindowPtr] = this;
            sizeNotReported.Add(this);
            glfwSetCursorPosCallback(WindowPtr, onPos);
            glfwSetScrollCallback(WindowPtr, onScroll);
            glfwSetMouseButtonCallback(WindowPtr, onButton);
            glfwSetKeyCallback(WindowPtr, onKey);
            glfwSetCharCallback(WindowPtr, onChar);
            glfwSetDropCallback(WindowPtr, onDrop);
            glfwSetWindowSizeCallback(WindowPtr, onSize);
            glfwSetWindowCloseCallback(WindowPtr, onClose);
            glfwSetWindowFocusCallback(WindowPtr, onFocus);
            context.MakeCurrent();
            GL.Load(name => glfwGetProcAddress(name));
        }

        private static void Raise(nint w, Action<NativeWindow> a)
        {
            try
            {
                if (windows.TryGetValue(w, out var n)) a(n);
            }
            catch (Exception e)
            {
                failure ??= ExceptionDispatchInfo.Capture(e);
            }
        }

        /// <summary>
        /// Runs GLFW's event processing, then reports each new window's first size as a resize, the way a window
        /// system reports a new window's size; an exception thrown by a handler is thrown here.
        /// </summary>
        internal static void AfterEvents(Action process)
        {
            process();
            foreach (var n in sizeNotReported.ToArray())
            {
                sizeNotReported.Remove(n);
                if (n.Exists) Raise(n.WindowPtr, w => w.OnResize(new ResizeEventArgs(w.ClientSize)));
            }
            var f = failure;
            failure = null;
            f?.Throw();
        }

        public event Action<MouseButtonEventArgs> MouseDown;
        public event Action<MouseButtonEventArgs> MouseUp;
        public event Action<MouseMoveEventArgs> MouseMove;
        public event Action<MouseWheelEventArgs> MouseWheel;
        public event Action<KeyboardKeyEventArgs> KeyDown;
        public event Action<TextInputEventArgs> TextInput;
        public event Action<FileDropEventArgs> FileDrop;

        public nint WindowPtr { get; }
        public IGLFWGraphicsContext Context => context;
        public bool Exists { get; private set; } = true;
        public bool IsExiting => !Exists || glfwWindowShouldClose(WindowPtr) != 0;

        public Vector2i Size
        {
            get { glfwGetWindowSize(WindowPtr, out int w, out int h); return new Vector2i(w, h); }
            set => glfwSetWindowSize(WindowPtr, value.X, value.Y);
        }

        /// <summary>
        /// Size and ClientSize are both GLFW's client-area size here, while OpenTK's Size includes
        /// the window frame.
        /// </summary>
        public Vector2i ClientSize { get => Size; set => Size = value; }

        public Vector2i Location
        {
            get { glfwGetWindowPos(WindowPtr, out int x, out int y); return new Vector2i(x, y); }
            set => glfwSetWindowPos(WindowPtr, value.X, value.Y);
        }

        public Box2i ClientRectangle
        {
            set
            {
                Location = value.Min;
                Size = value.Max - value.Min;
            }
        }

        public string Title
        {
            get => title;
            set { title = value; glfwSetWindowTitle(WindowPtr, value); }
        }

        public WindowBorder WindowBorder
        {
            get => border;
            set
            {
                border = value;
                glfwSetWindowAttrib(WindowPtr, (int)WindowHintBool.Decorated, value == WindowBorder.Hidden ? 0 : 1);
                glfwSetWindowAttrib(WindowPtr, (int)WindowHintBool.Resizable, value == WindowBorder.Resizable ? 1 : 0);
            }
        }

        public unsafe WindowState WindowState
        {
            get
            {
                if (glfwGetWindowMonitor(WindowPtr) != 0) return WindowState.Fullscreen;
                if (glfwGetWindowAttrib(WindowPtr, 0x20002) != 0) return WindowState.Minimized;
                return glfwGetWindowAttrib(WindowPtr, 0x20008) != 0 ? WindowState.Maximized : WindowState.Normal;
            }
            set
            {
                bool fullscreen = glfwGetWindowMonitor(WindowPtr) != 0;
                switch (value)
                {
                    case WindowState.Fullscreen when !fullscreen:
                        windowedLocation = Location;
                        windowedSize = Size;
                        var monitor = glfwGetPrimaryMonitor();
                        var mode = (VideoMode*)glfwGetVideoMode(monitor);
                        glfwSetWindowMonitor(WindowPtr, monitor, 0, 0, mode->Width, mode->Height, mode->RefreshRate);
                        break;
                    case WindowState.Normal when fullscreen:
                        glfwSetWindowMonitor(WindowPtr, 0, windowedLocation.X, windowedLocation.Y, windowedSize.X, windowedSize.Y, 0);
                        break;
                    case WindowState.Normal:
                        glfwRestoreWindow(WindowPtr);
                        break;
                    case WindowState.Minimized:
                        glfwIconifyWindow(WindowPtr);
                        break;
                    case WindowState.Maximized:
                        glfwMaximizeWindow(WindowPtr);
                        break;
                }
            }
        }

        public MouseCursor Cursor
        {
            get => cursor;
            set
            {
                cursor = value;
                if (value.Shape != 0 && !cursors.ContainsKey(value.Shape))
                    cursors[value.Shape] = glfwCreateStandardCursor(value.Shape);
                glfwSetCursor(WindowPtr, value.Shape == 0 ? 0 : cursors[value.Shape]);
            }
        }

        public Vector2 MousePosition
        {
            get { glfwGetCursorPos(WindowPtr, out double x, out double y); return new Vector2((float)x, (float)y); }
            set => glfwSetCursorPos(WindowPtr, value.X, value.Y);
        }

        public string ClipboardString
        {
            get => Marshal.PtrToStringUTF8(glfwGetClipboardString(WindowPtr)) ?? string.Empty;
            set => glfwSetClipboardString(WindowPtr, value);
        }

        public bool IsVisible
        {
            get => Exists && glfwGetWindowAttrib(WindowPtr, (int)WindowHintBool.Visible) != 0;
            set
            {
                if (value) glfwShowWindow(WindowPtr); else glfwHideWindow(WindowPtr);
            }
        }

        public void Focus() => glfwFocusWindow(WindowPtr);

        /// <summary>Waits up to <paramref name="timeout"/> seconds for events and processes them.</summary>
        public void ProcessEvents(double timeout) => AfterEvents(() => glfwWaitEventsTimeout(timeout));

        /// <summary>Asks the window to close, as its close button does: OnClosing may cancel it.</summary>
        public void Close()
        {
            var e = new CancelEventArgs();
            OnClosing(e);
            glfwSetWindowShouldClose(WindowPtr, e.Cancel ? 0 : 1);
        }

        protected virtual void OnResize(ResizeEventArgs e) { }

        protected virtual void OnClosing(CancelEventArgs e) { }

        protected virtual void OnFocusedChanged(FocusedChangedEventArgs e) { }

        public virtual void Dispose()
        {
            if (!Exists) return;
            Exists = false;
            windows.Remove(WindowPtr);
            sizeNotReported.Remove(this);
            glfwDestroyWindow(WindowPtr);
        }
    }

    public class GameWindow : NativeWindow
    {
        public GameWindow(GameWindowSettings gameWindowSettings, NativeWindowSettings nativeWindowSettings) : base(nativeWindowSettings)
        {
        }

        /// <summary>Processes events and renders a frame, again and again, until the window closes.</summary>
        public virtual void Run()
        {
            // Unlike OpenTK's GameWindow.Run, this loop makes no load, update or unload calls and
            // sets no frame rate. It polls events and renders one frame per turn, passing the
            // seconds elapsed since the previous turn.
            Context.MakeCurrent();
            var watch = Stopwatch.StartNew();
            while (!IsExiting)
            {
                GLFW.PollEvents();
                if (IsExiting) break;
                var time = watch.Elapsed.TotalSeconds;
                watch.Restart();
                OnRenderFrame(new FrameEventArgs(time));
            }
        }

        protected virtual void OnRenderFrame(FrameEventArgs args) { }
    }
}
