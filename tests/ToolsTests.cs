/*
 * Tests the static helpers in Tools: finding font files on disk, splitting what a shell command
 * prints into lines, and reading one embedded shader as a string, as bytes and as a stream.
 */
using Xunit;

namespace GraphicsManager.Tests;

public class ToolsTests
{
    [Fact]
    public void AddFontsToListFindsTtfAndOtfFilesInSubfolders()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        foreach (var f in new[] { "a.ttf", "b.txt", "sub/c.otf" })
            File.WriteAllText(Path.Combine(dir, f), "");
        var list = new List<string>();

        Tools.AddFontsToList(ref list, dir);

        // Order() is applied because directory enumeration has no fixed order; b.txt is skipped,
        // and sub/c.otf shows the search goes into subfolders.
        Assert.Equal([Path.Combine(dir, "a.ttf"), Path.Combine(dir, "sub", "c.otf")], list.Order());
    }

    [Fact]
    public void FamilyAndFontListsAreTheLinesACommandPrints()
    {
        Assert.Equal(["Sans", "Mono"], Tools.GetFamilyList(@"printf 'Sans\nMono\n'"));
        // The font list keeps only the text before each colon, so "/a.ttf: " becomes "/a.ttf".
        Assert.Equal(["/a.ttf", "/b.ttf"], Tools.GetFontList(@"printf '/a.ttf: \n/b.ttf: \n'"));
    }

    [Fact]
    public void ResourcesAreReadFromTheLibrary()
    {
        string text = Tools.GetResourceString("GraphicsManager.Shaders.Label.frag");

        Assert.Contains("u_texture", text);
        Assert.Equal(text.Length, Tools.GetResourceBytes("GraphicsManager.Shaders.Label.frag").Length);
        using var stream = Tools.GetResourceStream("GraphicsManager.Shaders.Label.frag");
        Assert.Equal(text.Length, stream.Length);
    }
}
