/*
 * Tests the Window and FPSWindow classes on a live display by drawing frames, reading back pixels
 * and checking control layout, hover, focus, drop, fullscreen and cross-thread invoke behaviour.
 * Gui drives each window: it creates windows, runs their loops, reads pixels, runs code on the
 * loop thread and sends pointer and key input with Xdo. Input and state checks run inside a
 * Gui.Run body or an Invoke, so window state is read on the loop thread. Two small subclasses
 * cancel closing, and KeyProbe records the keys and text a focused control receives.
 */
using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects;
using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Common.Input;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;
using Xunit;

namespace GraphicsManager.Tests;

public class WindowTests
{
    /// <summary>
    /// Channels are given in the 0–255 range, the same range that Gui.Pixel returns.
    /// </summary>
    private static readonly Color4 Red = new(255, 0, 0, 255), Blue = new(0, 0, 255, 255);

    [Fact]
    public void DrawsARectangleOverTheBackground()
    {
        using var window = Gui.NewWindow();
        window.BackgroundColor = Blue;
        window.Controls.Add(new Rectangle { Location = new(20, 30), Size = new(50, 40), BackgroundColor = Red });

        window.DrawFrame();

        // The rectangle covers x 20–69 and y 30–69, so (21,31) and (68,68) are inside it, while
        // (19,31), (71,50) and (40,71) fall just left, right and below it.
        Assert.Equal((255, 0, 0), Gui.Pixel(window, 21, 31));
        Assert.Equal((255, 0, 0), Gui.Pixel(window, 68, 68));
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 19, 31));
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 71, 50));
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 40, 71));
    }

    [Fact]
    public void StartRenderLoadsDrawsRaisesWindowLoadedAndCloseCleansTheControls()
    {
        using var window = Gui.NewWindow();
        var label = new Label(Gui.Family()) { Text = "x" };
        var rect = new Rectangle { Location = new(10, 10), Size = new(20, 20), BackgroundColor = Red };
        window.Controls.Add(rect);
        window.Controls.Add(label);
        bool loadedBeforeEvent = false;
        (byte, byte, byte) drawn = default;
        window.WindowLoaded += _ =>
        {
            // The handler captures state at the moment WindowLoaded is raised: by then every
            // control must be loaded and one frame already drawn, with (15,15) inside the
            // rectangle at 10–29.
            loadedBeforeEvent = rect.Loaded && label.Loaded;
            drawn = Gui.Pixel(window, 15, 15);
            return Task.CompletedTask;
        };

        Gui.Run(window, () => { });

        Assert.True(loadedBeforeEvent);
        Assert.Equal((255, 0, 0), drawn);
        // After the loop ends the window is exiting, and closing has unloaded its controls.
        Assert.True(window.IsExiting);
        Assert.False(label.Loaded);
    }

    [Fact]
    public void ResizingLaysControlsOutByAnchorAndDistance()
    {
        using var window = Gui.NewWindow(200, 150);
        var fill = new Rectangle { Location = new(10, 10), Size = new(100, 50), Anchor = ObjectAnchor.All, BackgroundColor = Red };
        var corner = new Rectangle { Location = new(170, 120), Size = new(20, 20), Anchor = ObjectAnchor.Right | ObjectAnchor.Bottom, BackgroundColor = Blue };
        var centred = new Rectangle { Location = new(80, 70), Size = new(40, 10), Anchor = ObjectAnchor.PreventWidthChange | ObjectAnchor.Top };
        window.Controls.Add(fill);
        window.Controls.Add(corner);
        window.Controls.Add(centred);
        window.DrawFrame();

        // The size grows by (100,50); PollEvents delivers the resize before the next frame lays
        // the controls out again.
        window.SetWindowSize(new Vector2i(300, 200));
        GLFW.PollEvents();
        window.DrawFrame();

        // Anchored on all sides, fill keeps its distances to every edge, so 100x50 grows by the
        // full delta to 200x100.
        Assert.Equal(new Vector2i(200, 100), fill.Size);
        // Right|Bottom keeps the distances to those edges, so (170,120) moves by the delta to
        // (270,170) and the size stays the same.
        Assert.Equal(new Vector2i(270, 170), corner.Location);
        Assert.Equal(new Vector2i(20, 20), corner.Size);
        // PreventWidthChange moves the control by half the width delta instead of stretching it:
        // 80 + 100/2 = 130; Top keeps y at 70.
        Assert.Equal(new Vector2i(130, 70), centred.Location);
        // (285,185) lies inside the moved corner box and (205,105) inside the grown fill, so the
        // pixels confirm the layout was also drawn.
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 285, 185));
        Assert.Equal((255, 0, 0), Gui.Pixel(window, 205, 105));
    }

    [Fact]
    public void HoverSetsTheControlTheCursorAndTheHitBox()
    {
        using var window = Gui.NewWindow();
        // Sub-hit-box coordinates are relative to the owning control: with rect at (50,50), the
        // pointer at (55,55) falls in this 10x10 box.
        var box = new SubHitBox { Location = new(0, 0), Size = new(10, 10), HoverMouse = MouseCursor.Default };
        var rect = new Rectangle { Location = new(50, 50), Size = new(60, 40), HoverMouse = MouseCursor.IBeam };
        rect.SubHitBoxes.Add(box);
        var events = new List<string>();
        rect.MouseEnter += _ => { events.Add("enter"); return Task.CompletedTask; };
        rect.MouseLeave += _ => { events.Add("leave"); return Task.CompletedTask; };
        window.Controls.Add(rect);

        Gui.Run(window, () =>
        {
            // (80,70) is inside rect, which spans 50–109 by 50–89, but outside its sub-hit-box, so
            // the control's IBeam cursor applies.
            Gui.Xdo("mousemove 80 70");
            Assert.Same(rect, Gui.OnLoop(window, () => window.HoveringControl));
            Assert.Same(MouseCursor.IBeam, Gui.OnLoop(window, () => window.Cursor));
            Assert.Null(window.HoveringHitBox);
            Gui.Xdo("mousemove 55 55");
            Assert.Same(box, Gui.OnLoop(window, () => window.HoveringHitBox));
            Assert.True(box.MouseInside);
            Gui.Xdo("mousemove 150 120");
            Assert.Null(Gui.OnLoop(window, () => window.HoveringControl));
            // Leaving every control sets the cursor back to the window's own HoverMouse.
            Assert.Same(window.HoverMouse, Gui.OnLoop(window, () => window.Cursor));
            Assert.False(box.MouseInside);
        });

        // Entering the sub-hit-box raises no extra leave or enter on rect, so exactly one pair is
        // recorded.
        Assert.Equal(["enter", "leave"], events);
    }

    [Fact]
    public void F11TogglesFullscreenAndBack()
    {
        using var window = Gui.NewWindow();

        Gui.Run(window, () =>
        {
            Gui.Xdo("mousemove 20 20");
            Gui.Xdo("key F11");
            Assert.Equal(WindowState.Fullscreen, Gui.OnLoop(window, () => window.WindowState));
            // The fullscreen client size is checked, and the second F11 must restore the normal
            // 200x150 size.
            Assert.Equal(new Vector2i(1280, 1024), Gui.OnLoop(window, () => window.CS));
            Gui.Xdo("key F11");
            Assert.Equal(WindowState.Normal, Gui.OnLoop(window, () => window.WindowState));
            Assert.Equal(new Vector2i(200, 150), Gui.OnLoop(window, () => window.CS));
        });
    }

    [Fact]
    public void CustomF11HidesTheBorderAndRestoresIt()
    {
        using var window = Gui.NewWindow();
        // With CustomF11 set, F11 hides the border and moves the window over the whole screen
        // instead of switching WindowState.
        window.CustomF11 = true;

        Gui.Run(window, () =>
        {
            Gui.Xdo("mousemove 20 20");
            Gui.Xdo("key F11");
            Assert.Equal(WindowBorder.Hidden, Gui.OnLoop(window, () => window.WindowBorder));
            Assert.Equal(new Vector2i(0, 0), Gui.OnLoop(window, () => window.Location));
            Assert.Equal(new Vector2i(1280, 1024), Gui.OnLoop(window, () => window.CS));
            Gui.Xdo("key F11");
            Assert.Equal(WindowBorder.Resizable, Gui.OnLoop(window, () => window.WindowBorder));
            // Restoring brings back the border and the size but keeps the window at (0,0).
            Assert.Equal(new Vector2i(0, 0), Gui.OnLoop(window, () => window.Location));
            Assert.Equal(new Vector2i(200, 150), Gui.OnLoop(window, () => window.CS));
        });
    }

    [Fact]
    public void KeysAndTextGoToTheFocusedControl()
    {
        using var window = Gui.NewWindow();
        var probe = new KeyProbe();
        // Keys and typed text are routed to the focused field, with no click needed.
        window.focused = probe;

        Gui.Run(window, () =>
        {
            Gui.Xdo("mousemove 20 20");
            Gui.Xdo("type ab");
        });

        Assert.Equal("ab", probe.Text);
        // GLFW key codes for letters equal their upper-case ASCII codes, so typing 'a' reports
        // Keys value 'A'.
        Assert.Contains((Keys)'A', probe.Keys);
    }

    [Fact]
    public void DroppedFilesReachTheHoveredControl()
    {
        using var window = Gui.NewWindow();
        var rect = new Rectangle { Location = new(50, 50), Size = new(60, 40) };
        string[] dropped = null;
        rect.FilesDroped += (_, files) => { dropped = files; return Task.CompletedTask; };
        window.Controls.Add(rect);

        Gui.Run(window, () =>
        {
            Gui.Xdo("mousemove 80 70");
            // The script is given two paths, one containing a space, to show each path arrives
            // whole; a non-zero exit code fails the test before the drop is checked.
            using var drop = System.Diagnostics.Process.Start("python3", [Path.Combine(AppContext.BaseDirectory, "xdnd.py"), "/tmp/a b.txt", "/tmp/c.png"]);
            drop.WaitForExit();
            Assert.Equal(0, drop.ExitCode);
        });

        Assert.Equal(["/tmp/a b.txt", "/tmp/c.png"], dropped);
    }

    [Fact]
    public void CenterWindowMovesItToTheMiddleOfTheMonitor()
    {
        using var window = Gui.NewWindow(200, 150);

        window.CenterWindow(0);
        GLFW.PollEvents();

        // (1280 − 200) / 2 = 540 and (1024 − 150) / 2 = 437, using the 1280x1024 screen size the
        // F11 tests expect.
        Assert.Equal(new Vector2i(540, 437), window.Location);
    }

    [Fact]
    public void StartRenderAsyncRunsTheLoopOnItsOwnThreadAndInvokeRunsThere()
    {
        using var window = Gui.NewWindow();
        var loaded = new TaskCompletionSource<int>();
        window.WindowLoaded += _ =>
        {
            loaded.SetResult(Environment.CurrentManagedThreadId);
            return Task.CompletedTask;
        };

        window.StartRenderAsync();

        // The wait is bounded at five seconds, so a loop that never loads fails the test instead
        // of hanging it.
        Assert.True(loaded.Task.Wait(5000));
        Assert.NotEqual(Environment.CurrentManagedThreadId, loaded.Task.Result);
        // Outside the loop thread InvokeRequired is true, while code run through the loop sees
        // false and the same thread id the load handler recorded.
        Assert.True(window.InvokeRequired);
        Assert.Equal(loaded.Task.Result, Gui.OnLoop(window, () => Environment.CurrentManagedThreadId));
        Assert.False(Gui.OnLoop(window, () => window.InvokeRequired));
        // Close is sent through the loop so the render thread ends before the window is disposed.
        Gui.OnLoop(window, () => { window.Close(); return 0; });
    }

    [Fact]
    public void InvokeFromOtherThreadsRunsEveryActionOnTheLoopPromptly()
    {
        using var window = Gui.NewWindow();
        using var child = Gui.NewWindow();
        window.Windows.Add(child);
        using var fps = new FPSWindow(new GameWindowSettings(), new NativeWindowSettings { Size = new(200, 150) });
        int ran = 0, fpsRan = 0;
        // Four parallel workers each queue 20000 actions, so 80000 invokes are expected per
        // window; the increments are safe without locking because every action runs on the loop
        // thread.
        void Flood(IWindow w, Action a) => Parallel.For(0, 4, _ => { for (int i = 0; i < 20000; i++) w.Invoke(a); });

        Gui.Run(window, () =>
        {
            Flood(window, () => ran++);
            // Until polls, reading the counter on the loop thread, until all 80000 queued actions
            // have run.
            Assert.True(Gui.Until(() => Gui.OnLoop(window, () => ran) == 80000));
        });
        var feed = Task.Run(() =>
        {
            try { Flood(fps, () => fpsRan++); }
            finally { fps.Invoke(fps.Close); }
        });
        fps.Run();

        feed.Wait();
        Assert.Equal(80000, fpsRan);
    }

    [Fact]
    public void AClosingHandlerThatCancelsKeepsTheWindowAndItsControls()
    {
        using var window = new Staying(new NativeWindowSettings { Size = new(200, 150) });
        using var fps = new StayingFPS(new GameWindowSettings(), new NativeWindowSettings { Size = new(200, 150) });
        var label = new Label(Gui.Family()) { Text = "x" };
        var fpsLabel = new Label(Gui.Family()) { Text = "x" };
        window.Controls.Add(label);
        fps.Controls.Add(fpsLabel);
        window.DrawFrame();
        // Drawing a frame and calling ParentResize come first, so the cancelled close meets
        // controls that are already loaded.
        fps.ParentResize();

        window.Close();
        fps.Close();

        // Because the close was cancelled, the controls must stay loaded and neither window may be
        // marked exiting.
        Assert.True(label.Loaded && fpsLabel.Loaded);
        Assert.False(window.IsExiting || fps.IsExiting);
    }

    private class Staying(NativeWindowSettings s) : Window(s)
    {
        /// <summary>
        /// Cancel is set before the base call, so the base closing logic already sees the
        /// cancellation.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) { e.Cancel = true; base.OnClosing(e); }
    }

    private class StayingFPS(GameWindowSettings g, NativeWindowSettings s) : FPSWindow(g, s)
    {
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) { e.Cancel = true; base.OnClosing(e); }
    }

    [Fact]
    public void ARectangleHandedToAnotherWindowIsDrawnThere()
    {
        using var first = Gui.NewWindow();
        using var second = Gui.NewWindow();
        var rect = new Rectangle { Location = new(20, 20), Size = new(30, 30), BackgroundColor = Red };
        first.Controls.Add(rect);
        first.DrawFrame();

        // After the transfer, the rectangle belongs to second and has been removed from first's
        // control list.
        rect.TransferOwners(second, second);
        second.DrawFrame();

        Assert.Equal((255, 0, 0), Gui.Pixel(second, 25, 25));
        Assert.Equal(0, first.Controls.Length);
    }

    [Fact]
    public void AControlCoveredByAnOpaqueOneIsNotVisible()
    {
        using var window = Gui.NewWindow();
        var hidden = new Rectangle { Location = new(20, 20), Size = new(10, 10) };
        var seen = new Rectangle { Location = new(100, 20), Size = new(10, 10) };
        window.Controls.Add(hidden);
        window.Controls.Add(seen);
        // Later controls are drawn on top; this opaque red rectangle fully covers hidden at
        // (20,20).
        window.Controls.Add(new Rectangle { Location = new(10, 10), Size = new(40, 40), BackgroundColor = Red });
        // A half-transparent cover (alpha 128) does not hide seen, so only opaque cover makes a
        // control invisible.
        window.Controls.Add(new Rectangle { Location = new(90, 10), Size = new(40, 40), BackgroundColor = new Color4(255, 0, 0, 128) });

        window.DrawFrame();

        Assert.False(hidden.IsVisible);
        Assert.True(seen.IsVisible);
    }

    [Fact]
    public void DrawsTexturesUprightWhereTheirLocationsSayInEveryDisplay()
    {
        using var window = Gui.NewWindow(520);
        window.BackgroundColor = new Color4(0, 0, 0, 255);
        var displays = new[] { TextureDisplay.Clamped, TextureDisplay.HorizontalCenter, TextureDisplay.Center, TextureDisplay.ProgressHorizontalCenter, TextureDisplay.TextureHorizontalCenter };
        for (int i = 0; i < 5; i++)
            window.Controls.Add(new Rectangle(Gui.Png(window, "updown.png")) { Location = new(10 + 100 * i, 30), Size = new(90, 60), TextureDisplay = displays[i] });
        window.DrawFrame();
        // a display set on a loaded rectangle uploads its own indices, and Clamped its own again
        ((Rectangle)window.Controls[0]).TextureDisplay = TextureDisplay.HorizontalCenter;
        ((Rectangle)window.Controls[1]).TextureDisplay = TextureDisplay.Clamped;

        window.DrawFrame();

        for (int x = 10; x < 500; x += 100)
        {
            // The centre column of each rectangle must show red near its top (y 33) and blue near
            // its bottom (y 86), so the texture is not flipped; the pixels just above, left of and
            // below each rectangle must keep the black background.
            Assert.Equal((255, 0, 0), Gui.Pixel(window, x + 45, 33));
            Assert.Equal((0, 0, 255), Gui.Pixel(window, x + 45, 86));
            Assert.Equal((0, 0, 0), Gui.Pixel(window, x + 45, 28));
            Assert.Equal((0, 0, 0), Gui.Pixel(window, x - 2, 60));
            Assert.Equal((0, 0, 0), Gui.Pixel(window, x + 45, 100));
        }
    }

    [Fact]
    public void FPSWindowDrawsEveryFrameAndRunsInvokesFirst()
    {
        using var window = new FPSWindow(new GameWindowSettings(), new NativeWindowSettings { Size = new(200, 150) });
        var rect = new Rectangle { Location = new(20, 20), Size = new(30, 30), BackgroundColor = Red };
        window.Controls.Add(rect);
        bool? loaded = null;
        // WindowLoaded records whether the rectangle had been loaded by the time the event was
        // raised.
        window.WindowLoaded += _ => Task.FromResult(loaded = rect.Loaded);
        int first = -1, next = -1;
        (byte, byte, byte) drawn = default;
        window.Invoke(() =>
        {
            first = window.Frame;
            // An Invoke queued from inside an invoke runs on the following frame, so next must be
            // exactly first + 1.
            window.Invoke(() =>
            {
                next = window.Frame;
                drawn = Gui.Pixel(window, 25, 25);
                window.Close();
            });
        });

        window.Run();

        Assert.Equal(first + 1, next);
        Assert.Equal((255, 0, 0), drawn);
        Assert.True(loaded);
    }

    [Fact]
    public void FPSWindowTracksHoverAndSendsKeysToTheFocusedControl()
    {
        // Placing the window at the screen origin makes the Xdo pointer coordinates match the
        // window coordinates.
        using var window = new FPSWindow(new GameWindowSettings(), new NativeWindowSettings { Size = new(200, 150) }) { Location = new(0, 0) };
        var probe = new KeyProbe { Location = new(50, 50), Size = new(60, 40), HoverMouse = MouseCursor.IBeam };
        window.Controls.Add(probe);
        window.focused = probe;
        IRenderObject hovered = null;
        MouseCursor cursor = null, left = null;
        // By the time MouseLeave is raised, the cursor has already been reset to Default.
        probe.MouseLeave += _ => Task.FromResult(left = window.Cursor);
        // Input and checks come from a separate thread because Run blocks this thread; each window
        // read goes through Invoke so it happens on the loop.
        new Thread(() =>
        {
            Gui.Xdo("mousemove 80 70");
            Gui.Xdo("type a");
            window.Invoke(() => (hovered, cursor) = (window.HoveringControl, window.Cursor));
            Gui.Xdo("mousemove 150 20");
            window.Invoke(window.Close);
        }).Start();

        window.Run();

        Assert.Same(probe, hovered);
        Assert.Same(MouseCursor.IBeam, cursor);
        Assert.Same(MouseCursor.Default, left);
        Assert.Equal("a", probe.Text);
        Assert.Contains((Keys)'A', probe.Keys);
    }

    private class KeyProbe : Rectangle
    {
        public string Text = "";
        public List<Keys> Keys = [];
        public override void SendKeyEvent(KeyboardKeyEventArgs KeyArgs) => Keys.Add(KeyArgs.Key);
        /// <summary>
        /// Typed characters reach the control through SendClipEvent, so Text collects the typed
        /// string.
        /// </summary>
        public override void SendClipEvent(string ClipString) => Text += ClipString;
    }
}
