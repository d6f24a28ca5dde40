using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;
using Xunit;

namespace GraphicsManager.Tests;

public class WindowTests
{
    [Fact]
    public void DrawsARectangleOverTheBackground()
    {
        using var window = Gui.NewWindow();
        window.BackgroundColor = new Color4(0, 0, 255, 255);
        window.Controls.Add(new Rectangle { Location = new(20, 30), Size = new(50, 40), BackgroundColor = new Color4(255, 0, 0, 255) });

        window.DrawFrame();

        Assert.Equal((255, 0, 0), Gui.Pixel(window, 21, 31));
        Assert.Equal((255, 0, 0), Gui.Pixel(window, 68, 68));
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 19, 31));
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 71, 50));
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 40, 71));
    }
}
