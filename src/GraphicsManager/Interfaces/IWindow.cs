/*
 * Declares what a window exposes to its contents beyond IParent: hover, focus and active-menu
 * state, the graphics context, mouse position, frame counters, clipboard and title text, and
 * events for mouse, keyboard, text input and file drops. It also declares Invoke with an
 * InvokeRequired flag, and two overloads each of CheckParent and CopyFromFrontToBack. No shared
 * state or call order is fixed here; implementations decide both.
 */
using GraphicsManager.Objects.Core;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;
using System;

namespace GraphicsManager.Interfaces
{
    public interface IWindow: IParent
    {
        public IRenderObject HoveringControl { get; set; }
        public IGLFWGraphicsContext Context { get; }
        public bool ShowMissingChar { get;}

        public Matrix4 WindowSizeMatrix { get; }
        public Vector2i CS { get; }
        public bool LastFrameIsResize { get; }
        
        /// <summary>
        /// Of the frame flags, only this one can be set by callers; UseLiveView and
        /// LastFrameIsResize are read-only.
        /// </summary>
        public bool UseSubFrames { get; set; }
        public bool UseLiveView { get; }
        public ContextMenu ActiveMenu { get; set; }

        public void CheckParent(IParent p, IRenderObject c, int xx, Vector2i di);
        public void CheckParent(IParent p);

        public event Action<MouseButtonEventArgs>? MouseDown;
        public event Action<FileDropEventArgs>? FileDrop;
        public event Action<MouseWheelEventArgs>? MouseWheel;
        public event Action<MouseButtonEventArgs>? MouseUp;
        public event Action<MouseMoveEventArgs>? MouseMove;
        public event Action<KeyboardKeyEventArgs>? KeyDown;
        public event Action<TextInputEventArgs>? TextInput;
        public Vector2i Location { get; set; }

        public IRenderObject focused { get; set; }
        public string ClipboardString { get; set; }

        public string Title { get; set; }

        public Vector2 MousePosition { get; set; }

        public bool CanControleUpdate { get; }
        public void Invoke(Action A);
        public bool InvokeRequired { get; }
        public bool LogFrames { get; set; }
        



        public int SubFrameCount { get; }
        public int Frame { get; }

        /// <summary>
        /// Unlike the parameterless form, this overload takes a source rectangle (x, y, width,
        /// height) and a NewX, NewY destination.
        /// </summary>
        public void CopyFromFrontToBack(int x, int y, int width, int height, int NewX, int NewY);
        public void CopyFromFrontToBack();


    }
}
