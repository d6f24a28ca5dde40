/*
 * Loads font families from zips built by Gui.Zip or from a folder, with each file named after its
 * family and weight. The tests check how FontInteraction resolves weight and italic to the nearest
 * loaded face. They also check how added families serve missing glyphs and how glyph metrics
 * follow pixel height. Several tests repeat the same steps with the classes under the Repeat alias
 * and expect the same results. FontFamily.MemoryFont and FontPath are static, so the settings one
 * test leaves are seen by the tests that run after it.
 */
using GraphicsManager.Enums;
using GraphicsManager.Objects.Core;
using Xunit;
using Repeat = GraphicsManager.Objects.Core.Fonts;

namespace GraphicsManager.Tests;

public class FontTests
{
    /// <summary>
    /// Five DejaVu files named so the family has Regular, Bold, ExtraLight, Italic and BoldItalic,
    /// but no Thin, Medium or Black.
    /// </summary>
    private static Stream Weights() => Gui.Zip(("DejaVuSans.ttf", "Fam-Regular.ttf"), ("DejaVuSans-Bold.ttf", "Fam-Bold.ttf"),
        ("DejaVuSans-ExtraLight.ttf", "Fam-ExtraLight.ttf"), ("DejaVuSans-Oblique.ttf", "Fam-Italic.ttf"), ("DejaVuSans-BoldOblique.ttf", "Fam-BoldItalic.ttf"));

    [Fact]
    public void TakesEachFilesWeightAndItalicFromItsNameAndTheNearestWeight()
    {
        FontFamily.MemoryFont = true;
        var font = FontInteraction.Load(FontFamily.LoadFontFamily(Weights(), "Fam"));
        var regular = font.CurrentFonts[0];

        Assert.Equal(FontSize.Regular, font.FontSize);
        font.FontSize = FontSize.Black;
        // Black is not loaded, so the nearest loaded weight, Bold, is used and reported, with a
        // different font.
        Assert.Equal(FontSize.Bold, font.FontSize);
        Assert.NotSame(regular, font.CurrentFonts[0]);
        font.FontSize = FontSize.Thin;
        // Thin falls to ExtraLight, the lightest weight loaded.
        Assert.Equal(FontSize.ExtraLight, font.FontSize);
        font.FontSize = FontSize.Medium;
        // Medium falls back to Regular, and the very same font object comes back.
        Assert.Same(regular, font.CurrentFonts[0]);
        font.Italic = true;
        Assert.True(font.Italic);
        Assert.NotSame(regular, font.CurrentFonts[0]);
        // The italic Regular l, from the oblique file, has a wider bounding box than the upright l
        // from a plain family.
        Assert.True(Texture.GetChar(font, 'l').Size.X > Texture.GetChar(FontInteraction.Load(Gui.Family()), 'l').Size.X);
    }

    [Fact]
    public void AFolderOrAFileWithoutExtensionInTheZipIsPassedOver()
    {
        // Adds a folder entry and a file with no extension to a one-font zip; loading must pass
        // over both and still give usable glyphs.
        static Stream WithOthers()
        {
            var zip = Gui.Zip(("DejaVuSans.ttf", "Fam-Regular.ttf"));
            using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Update, true))
            {
                archive.CreateEntry("extra/");
                archive.CreateEntry("LICENSE");
            }
            zip.Position = 0;
            return zip;
        }

        Assert.False(Texture.GetChar(FontInteraction.Load(FontFamily.LoadFontFamily(WithOthers(), "Others")), 'A').Bad);
        Assert.NotNull(Repeat.FontInteraction.Load(Repeat.FontFamily.LoadFontFamily(WithOthers(), "Others")).CurrentFonts[0]);
    }

    [Fact]
    public void AFamilyAddedToACloneIsNotAddedToTheOriginal()
    {
        var font = FontInteraction.Load(FontFamily.LoadFontFamily(Weights(), "Fam"));
        var repeat = Repeat.FontInteraction.Load(Repeat.FontFamily.LoadFontFamily(Weights(), "Fam"));

        // Only the clones get the extra family, so each original still has its one family, and
        // italic can still be set on it.
        font.Clone().AddFamily(Gui.Family("Other"));
        repeat.Clone().AddFamily(Repeat.FontFamily.LoadFontFamily(Gui.Zip(("DejaVuSans.ttf", "B-Regular.ttf")), "B"));
        font.Italic = repeat.Italic = true;

        Assert.Equal((1, 1), (font.Families.Count, repeat.Families.Count));
        Assert.True(font.Italic && repeat.Italic);
    }

    [Fact]
    public void WithoutMemoryFontTheFilesGoUnderFontPath()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        (FontFamily.MemoryFont, FontFamily.FontPath) = (false, dir);

        // With MemoryFont off, the five zip entries are written as files under
        // FontPath/GM_Familys/OnDisk, and glyphs still load from them.
        var family = FontFamily.LoadFontFamilyTask(Weights(), "OnDisk").Result;

        // Set back before the asserts, so a failing assert does not leave later tests writing to
        // disk.
        FontFamily.MemoryFont = true;
        Assert.Equal(5, Directory.GetFiles(Path.Combine(dir, "GM_Familys", "OnDisk")).Length);
        Assert.False(Texture.GetChar(FontInteraction.Load(family), 'A').Bad);
    }

    [Fact]
    public void ItalicKeepsTheUprightFontOfAFamilyWithoutItalicAndTheFallbackServesMissingGlyphs()
    {
        var font = FontInteraction.Load(FontFamily.LoadFontFamily(Weights(), "Fam"));
        var mono = FontInteraction.Load(Gui.Family("Mono", "DejaVuSansMono.ttf"));
        // DejaVu Sans Mono has no glyph for Ǆ, so the lookup is Bad until DejaVu Sans is added as
        // a second family.
        Assert.True(Texture.GetChar(mono, 'Ǆ').Bad);

        mono.AddFamily(font.Families[0]);
        font.AddFamily(Gui.Family("Fallback"));
        // Fallback has only a Regular file, so its font at index 1 stays the same when italic and
        // weight change.
        var upright = font.CurrentFonts[1];
        font.Italic = true;
        font.FontSize = FontSize.Black;
        // A fresh single-family interaction set to Bold italic must resolve to the same font
        // object as index 0 above, where Black fell to Bold.
        var solo = FontInteraction.Load(font.Families[0]);
        solo.FontSize = FontSize.Bold;
        solo.Italic = true;

        Assert.False(Texture.GetChar(mono, 'Ǆ').Bad);
        Assert.Same(upright, font.CurrentFonts[1]);
        Assert.Equal(FontSize.Bold, font.FontSize);
        Assert.Same(solo.CurrentFonts[0], font.CurrentFonts[0]);
    }

    [Fact]
    public void LoadsAFolderOfFontsByTheirNamesAsFromAZip()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        foreach (var (file, name) in new[] { ("DejaVuSans.ttf", "Dv_Regular.ttf"), ("DejaVuSans-Bold.ttf", "Dv_Bold.ttf"), ("DejaVuSans-Oblique.ttf", "Dv_Italic.ttf") })
            File.Copy(Path.Combine(Path.GetDirectoryName(Gui.Ttf)!, file), Path.Combine(dir, name));

        // The underscore is passed as the separator between family and weight in the file names.
        var font = FontInteraction.Load(FontFamily.LoadFontFamily(dir, "Dv", "_").Result);
        var repeat = Repeat.FontInteraction.Load(Repeat.FontFamily.LoadFontFamily(dir, "Dv", "_").Result);
        font.FontSize = repeat.FontSize = FontSize.Black;
        // There is no Black file, so both class sets settle on Bold.
        Assert.Equal((FontSize.Bold, FontSize.Bold), (font.FontSize, repeat.FontSize));
        font.FontSize = repeat.FontSize = FontSize.Regular;
        // Italic is set after the weight goes back to Regular, matching the Dv_Italic file.
        font.Italic = repeat.Italic = true;

        Assert.True(font.Italic && repeat.Italic);
    }

    [Fact]
    public void PixelHeightAndExtraLinePixelsReloadTheUi()
    {
        var font = FontInteraction.Load(Gui.Family());
        int reloads = 0;
        font.ReloadUI += () => { reloads++; return Task.CompletedTask; };
        var small = Texture.GetChar(font, 'H');

        font.PixelHeight = 48;
        font.ExtraLinePixels = 3;

        // Each of the two settings raises ReloadUI once.
        Assert.Equal(2, reloads);
        // 48 pixels against the 12 used by default makes H four times as tall; precision 2
        // compares the two values to two decimal places.
        Assert.Equal(small.Size.Y * 4, Texture.GetChar(font, 'H').Size.Y, 2f);
    }

    [Fact]
    public void TheRepeatedFontClassesFollowTheSameRules()
    {
        Repeat.FontFamily.MemoryFont = true;
        var font = Repeat.FontInteraction.Load(Repeat.FontFamily.LoadFontFamily(Weights(), "Fam"));

        font.FontSize = FontSize.Black;
        Assert.Equal(FontSize.Bold, font.FontSize);
        font.FontSize = FontSize.Regular;
        font.AddFamily(Repeat.FontFamily.LoadFontFamilyTask(Gui.Zip(("DejaVuSans.ttf", "B-Regular.ttf")), "B").Result);
        // Family B has only a Regular file, so its upright font at index 1 must stay the same
        // after italic and Black are set.
        var upright = font.CurrentFonts[1];
        font.Italic = true;
        font.FontSize = FontSize.Black;

        Assert.True(font.Italic);
        Assert.Equal(FontSize.Bold, font.FontSize);
        Assert.Same(upright, font.CurrentFonts[1]);
    }

    [Fact]
    public void AGlyphHasItsMetricsAtThePixelHeight()
    {
        var font = FontInteraction.Load(Gui.Family());
        font.PixelHeight = 40;

        var h = Texture.GetChar(font, 'H');

        // At 40 pixels, H is 28 to 31 tall. Bearing.Y equal to the height puts H on the baseline,
        // and Advance is in 26.6 fixed point, so shifting right by 6 gives whole pixels.
        Assert.InRange(h.Size.Y, 28, 31);
        Assert.Equal(h.Size.Y, h.Bearing.Y);
        Assert.InRange(h.Advance >> 6, 29, 31);
        Assert.False(h.Bad);
    }
}
