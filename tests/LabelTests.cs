/*
 * Checks how Label measures and draws: size from glyph advance, bearing and width, and line height
 * from the face's metrics. It also checks wrapping under MaxSize, password masking, colour on
 * screen, the missing-glyph box, clicks and the context menu. Further tests check that
 * RainbowLabel colours its glyphs across the text and measures like a Label with the same text.
 */
using GraphicsManager.Objects;
using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;
using Xunit;

namespace GraphicsManager.Tests;

public class LabelTests
{
    private static bool Green((byte R, byte G, byte B) p) => p.G > 100 && p.R < 60 && p.B < 60;

    [Fact]
    public void TextSetsTheSizeFromTheGlyphsAndLineHeightFromTheFace()
    {
        var label = new Label(Gui.Family());
        var face = label.Font.CurrentFonts[0].Face;
        var h = Texture.GetChar(label.Font, 'H');

        label.Text = "HH";
        var one = label.Size;
        label.Text = "HH\nH";

        // Line height is the face's height in font units scaled to the 12-pixel default, 12 ×
        // Height / UnitsPerEM, truncated.
        Assert.Equal((uint)(12f * face.Height / face.UnitsPerEM), label.LineHeight);
        // A line's width is the first H's advance in whole pixels plus the last H's left bearing
        // and bitmap width, so the final glyph is measured by its ink rather than by its advance.
        Assert.Equal(new Vector2i((int)((h.Advance >> 6) + h.Bearing.X + h.Size.X), (int)label.LineHeight), one);
        // A newline adds one line height, while the width stays that of the widest line.
        Assert.Equal(new Vector2i(one.X, 2 * (int)label.LineHeight), label.Size);
        // With a password character, the size is measured on HH whatever the text is.
        label.PasswordChar = 'H';
        label.Text = "ab";
        Assert.Equal(one, label.Size);
    }

    [Fact]
    public void MaxSizeWrapsAtSpaces()
    {
        var label = new Label(Gui.Family()) { Text = "aaaa bbbb" };
        int width = label.Size.X;

        // One pixel wider than aaaa bbbb, so cccc must wrap at the space onto a second line, and
        // the width stays that of the first line.
        label.MaxSize = new Vector2i(width + 1, 100);
        label.Text = "aaaa bbbb cccc";

        Assert.Equal(2 * (int)label.LineHeight, label.Size.Y);
        Assert.Equal(width, label.Size.X);
    }

    [Fact]
    public void DrawsItsTextInItsColourWhereLocationSays()
    {
        using var window = Gui.NewWindow();
        var label = new Label(Gui.Family()) { Location = new(40, 30), Text = "HH", Color = new Color4(0, 255, 0, 255) };
        window.Controls.Add(label);

        window.DrawFrame();

        Assert.True(Gui.Count(window, 40, 30, label.Size.X, label.Size.Y, Green) > 20);
        // There is no green just left of or above the label's box, so the text starts at Location.
        Assert.Equal(0, Gui.Count(window, 30, 20, 10, 30, Green) + Gui.Count(window, 40, 20, 30, 10, Green));
        label.Color = new Color4(0, 0, 255, 255);
        // No frame is drawn between the colour change and this count.
        Assert.Equal(0, Gui.Count(window, 40, 30, label.Size.X, label.Size.Y, Green));
    }

    [Fact]
    public void AMissingGlyphIsDrawnAsABoxOnlyWhereTheWindowShowsMissingChars()
    {
        // Each call opens its own window, so the ShowMissingChar setting used in one call does not
        // reach the other.
        int Drawn(bool show)
        {
            using var window = Gui.NewWindow();
            window.ShowMissingChar = show;
            window.Controls.Add(new Label(Gui.Family("Mono", "DejaVuSansMono.ttf")) { Location = new(10, 10), Text = "Ǆ" });
            window.DrawFrame();
            return Gui.Count(window, 10, 10, 20, 20, p => p.R > 100);
        }

        // Mono lacks Ǆ, so nothing is drawn without ShowMissingChar, and a box of bright pixels is
        // drawn with it.
        Assert.Equal(0, Drawn(false));
        Assert.True(Drawn(true) > 10);
    }

    [Fact]
    public void ALeftClickRaisesClickedAndARightClickOpensItsContextMenu()
    {
        using var window = Gui.NewWindow();
        var label = new Label(Gui.Family()) { Location = new(20, 20), Text = "Click here", ContextMenu = new BetterContextMenu() };
        label.ContextMenu.AddLine();
        int clicks = 0;
        label.Clicked += _ => { clicks++; return Task.CompletedTask; };
        window.Controls.Add(label);

        Gui.Run(window, () =>
        {
            Gui.Xdo("mousemove 30 25 click 1");
            Assert.Equal(1, clicks);
            // The right click lands where the pointer already is, still on the label.
            Gui.Xdo("click 3");
            Assert.True(label.ContextMenu.Visible);
            // A left click away from the label and the menu closes the menu and is not counted, as
            // the final check shows.
            Gui.Xdo("mousemove 150 5 click 1");
            Assert.False(label.ContextMenu.Visible);
        });

        Assert.Equal(1, clicks);
    }

    [Fact]
    public void RainbowLabelColoursItsTextRedToMagentaWithoutDisturbingLabel()
    {
        using var window = Gui.NewWindow();
        var font = FontInteraction.Load(Gui.Family());
        font.PixelHeight = 24;
        var label = new Label(font) { Location = new(10, 10), Text = "Hg", Color = new Color4(0, 255, 0, 255) };
        var rainbow = new RainbowLabel(font) { Location = new(10, 60), Text = "IIIIIIIIII" };
        var hg = new RainbowLabel(font) { Text = "Hg" };
        window.Controls.Add(label);
        window.Controls.Add(rainbow);
        int advance = Texture.GetChar(font, 'I').Advance >> 6;

        window.DrawFrame();

        Assert.True(Gui.Count(window, 10, 60, advance, 24, p => p.R > 200 && p.G < 60 && p.B < 60) > 5);
        Assert.True(Gui.Count(window, 10 + 9 * advance, 60, advance, 24, p => p.B > 200 && p.G < 60 && p.R is > 60 and < 200) > 5);
        Assert.True(Gui.Count(window, 10, 10, label.Size.X, label.Size.Y, Green) > 20);
        // The rainbow label is as tall as the 24-pixel height.
        Assert.Equal(new Vector2i(rainbow.Size.X, 24), rainbow.Size);
        // A RainbowLabel measures like a Label with the same Hg text, and with that text
        // TrueHeight exceeds PostiveTrueHeight.
        Assert.Equal((hg.TrueHeight, hg.PostiveTrueHeight), (label.TrueHeight, label.PostiveTrueHeight));
        Assert.True(label.TrueHeight > label.PostiveTrueHeight);
    }
}
