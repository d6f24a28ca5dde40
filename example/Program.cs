// A window with a coloured rectangle, a label and a textured button, drawn until the window is closed.
// Usage: dotnet run --project example [path/to/Font.ttf]
using System.IO.Compression;
using GraphicsManager;
using GraphicsManager.Objects;
using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;
using OpenTK.Windowing.Desktop;

string ttf = args.Length > 0 ? args[0] : "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
// LoadFontFamily is given a zip stream, so the single font file is packed into an in-memory
// archive as Example-Regular.ttf. Passing leaveOpen true keeps the MemoryStream usable after the
// archive is disposed, and disposing the archive writes its closing directory.
var zip = new MemoryStream();
using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
    archive.CreateEntryFromFile(ttf, "Example-Regular.ttf");
// Writing left the position at the end, so it is rewound and the loader reads the archive from its
// start.
zip.Position = 0;
FontFamily family = FontFamily.LoadFontFamily(zip, "Example");

var window = new Window(new NativeWindowSettings { Title = "GraphicsManager example", Size = new Vector2i(480, 240) })
{
    BackgroundColor = new Color4(30, 30, 40, 255),
    LogFrames = false
};
window.Controls.Add(new Rectangle { Location = new(20, 20), Size = new(120, 80), BackgroundColor = new Color4(200, 40, 40, 255) });
window.Controls.Add(new Label(family) { Location = new(160, 30), Text = "Hello, GraphicsManager" });

using var png = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "button.png"));
var button = new RoundedButton(window.TextureManager.AddTexture(png), family)
{
    Location = new(160, 120),
    Size = new(160, 48),
    Text = "Click me",
    FontColor = new Color4(0, 0, 0, 255)
};
// The handler does its work synchronously and returns a completed Task.
button.Clicked += _ =>
{
    Console.WriteLine("clicked");
    return Task.CompletedTask;
};
window.Controls.Add(button);
window.StartRender();
