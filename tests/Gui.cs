using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.ExceptionServices;
using GraphicsManager;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects.Core;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GraphicsManager.Tests;

/// <summary>Opens real windows (under Xvfb), reads back what they drew and drives the X pointer and keyboard.</summary>
public static class Gui
{
    public const string Ttf = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

    public static Window NewWindow(int w = 200, int h = 150)
    {
        var window = new Window(new NativeWindowSettings { Size = new Vector2i(w, h), Title = "test" }) { LogFrames = false };
        // At the origin, window coordinates match the screen coordinates that xdotool moves the
        // pointer to.
        window.Location = new Vector2i(0, 0);
        GLFW.PollEvents();
        return window;
    }

    /// <summary>The colour at (x, y) of what the window last drew (Mesa keeps it in the back buffer after a swap), y counted down from its top.</summary>
    public static (byte R, byte G, byte B) Pixel(IWindow window, int x, int y)
    {
        window.Context.MakeCurrent();
        var p = new byte[4];
        GL.ReadBuffer(ReadBufferMode.Back);
        // Rows are packed without padding, so p receives exactly one pixel's four bytes.
        GL.PixelStore(PixelStoreParameter.PackAlignment, 1);
        // OpenGL counts rows up from the bottom edge, so the top-down y is mirrored against
        // window.CS.Y.
        GL.ReadPixels(x, window.CS.Y - 1 - y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, p);
        return (p[0], p[1], p[2]);
    }

    /// <summary>A zip of DejaVu fonts: each pair is a file of fonts-dejavu-core and its name in the zip.</summary>
    public static Stream Zip(params (string File, string Name)[] fonts)
    {
        var zip = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed, which writes its
        // directory.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (var (file, name) in fonts)
                archive.CreateEntryFromFile(Path.Combine(Path.GetDirectoryName(Ttf)!, file), name);
        zip.Position = 0;
        return zip;
    }

    public static FontFamily Family(string name = "DejaVu", string file = "DejaVuSans.ttf") => FontFamily.LoadFontFamily(Zip((file, name + "-Regular.ttf")), name);

    /// <summary>How many pixels of the box at (x, y) of size (w, h) match.</summary>
    public static int Count(IWindow window, int x, int y, int w, int h, Func<(byte R, byte G, byte B), bool> match)
    {
        // Each pixel is a separate read, so a 200×40 box costs 8000 reads.
        int n = 0;
        for (int i = x; i < x + w; i++)
            for (int j = y; j < y + h; j++)
                if (match(Pixel(window, i, j)))
                    n++;
        return n;
    }

    public static Texture Png(Window window, string name = "button.png")
    {
        using var png = File.OpenRead(Path.Combine(AppContext.BaseDirectory, name));
        return window.TextureManager.AddTexture(png);
    }

    /// <summary>
    /// Starts the window's own loop (StartRender) and runs <paramref name="script"/> beside it once the window has
    /// loaded; the window is closed when the script ends, and what the script threw is thrown here.
    /// </summary>
    private static Window running;

    public static void Run(Window window, Action script)
    {
        // Set on the script's thread and thrown only after StartRender has returned.
        ExceptionDispatchInfo failure = null;
        window.WindowLoaded += _ =>
        {
            new Thread(() =>
            {
                try { script(); }
                catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                finally { window.Invoke(window.Close); }
            }).Start();
            return Task.CompletedTask;
        };
        // Xdo reads this to know whether there is a loop to wait on.
        running = window;
        window.StartRender();
        running = null;
        // ExceptionDispatchInfo rethrows with the script's own stack trace.
        failure?.Throw();
    }

    /// <summary>Runs <paramref name="f"/> on the window's loop and waits for its result.</summary>
    public static T OnLoop<T>(Window window, Func<T> f)
    {
        var result = new TaskCompletionSource<T>();
        window.Invoke(() =>
        {
            try { result.SetResult(f()); }
            catch (Exception e) { result.SetException(e); }
        });
        // A stalled loop fails the test after 5 s instead of hanging it. If f threw, Result
        // rethrows it wrapped in an AggregateException.
        Assert.True(result.Task.Wait(5000), "the window's loop did not run the action");
        return result.Task.Result;
    }

    /// <summary>Waits up to two seconds for <paramref name="condition"/>, for what a control's own timer does.</summary>
    public static bool Until(Func<bool> condition)
    {
        // 100 × 20 ms gives about two seconds. The condition gets one last check after the final
        // sleep.
        for (int i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(20);
        return condition();
    }

    /// <summary>
    /// Sends pointer or keyboard input to the X display with xdotool, then waits until the running window's loop has
    /// processed events since (or a while, where no loop runs yet).
    /// </summary>
    public static void Xdo(string args)
    {
        using (var p = Process.Start(new ProcessStartInfo("xdotool", args) { RedirectStandardError = true })!)
            p.WaitForExit();
        Thread.Sleep(50);
        if (running == null)
            Thread.Sleep(100);
        else
            for (int i = 0; i < 2; i++)
                OnLoop(running, () => 0);
    }
}
