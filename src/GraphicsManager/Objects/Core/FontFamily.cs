/*
 * Loads a font family from a zip archive into two tables keyed by weight, one upright and one
 * italic, which FontInteraction reads when choosing faces. Each entry's lowercase file name
 * without extension is matched against weight suffixes preceded by the extra separator. A match
 * either copies the entry into memory or extracts it to a temporary folder, depending on the
 * static MemoryFont switch. The directory overload first zips a folder into memory and then
 * follows the same path. Every family loaded is appended to the static AllFams list.
 */
using GraphicsManager.Enums;
using SharpFont;
using System.IO.Compression;

namespace GraphicsManager.Objects.Core;

public class FontFamily
{
    private static uint index = 0;
    /// <summary>
    /// Root folder under which file-backed fonts are extracted when MemoryFont is false; it is
    /// created on demand.
    /// </summary>
    public static string FontPath = Path.GetTempPath();

    internal static List<FontFamily> AllFams = new();

    /// <summary>
    /// Read at load time: true keeps each font as bytes in memory, false writes it to disk under
    /// FontPath first.
    /// </summary>
    public static bool MemoryFont = false;

    private FontSize fs;

    private FontFamily() { }
    public required string Family { get; init; }

    public event Func<Task> ReloadUI;

    public static Task<FontFamily> LoadFontFamilyTask(Stream FamilyZip, string Family, string extra = "-")
    {
        // Runs the load synchronously and wraps the result, so the returned task is already
        // complete.
        return Task.FromResult(LoadFontFamily(FamilyZip, Family, extra));
    }

    public static FontFamily LoadFontFamily(Stream FamilyZip, string Family, string extra = "-")
    {
        // Lowercased to match the lowercased entry names compared below.
        extra = extra.ToLower();
        var fml = new FontFamily() { Family = Family };
        // The family is registered before the archive is read, so it stays in AllFams even if
        // parsing later throws.
        AllFams.Add(fml);
        using var fo = new ZipArchive(FamilyZip, ZipArchiveMode.Read, false);
        foreach(ZipArchiveEntry f in fo.Entries)
        {
            string subj = f.Name.ToLower();
            subj = Path.GetFileNameWithoutExtension(subj);
            // Adds the current entry under weight fs to the italic table when i is true, else to
            // the upright table. The first entry for a weight wins, and later duplicates are
            // skipped without being loaded.
            var addFont = (FontSize fs, bool i = false) =>
                {
                    if (MemoryFont)
                    {
                        using Stream ms = f.Open();
                        using MemoryStream nm = new();
                        ms.CopyTo(nm);
                        byte[] data = nm.ToArray();
                        if (i)
                        {
                            if (!fml.InternalFontsi.ContainsKey(fs))
                                fml.InternalFontsi.Add(fs, Font.MakeFontFromByteArray(data));
                        }
                        else
                        {
                            if (!fml.InternalFonts.ContainsKey(fs))
                                fml.InternalFonts.Add(fs, Font.MakeFontFromByteArray(data));
                        }
                    }
                    else
                    {
                        var path = FontPath;
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        path = Path.Combine(path, "GM_Familys");
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        path = Path.Combine(path, fml.Family);
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        // Files are written to FontPath/GM_Familys/<Family>/ under a random name,
                        // overwriting any file that already has that name.
                        path = Path.Combine(path, Path.GetRandomFileName());
                        f.ExtractToFile(path, true);
                        if (i)
                        {
                            if (!fml.InternalFontsi.ContainsKey(fs))
                                fml.InternalFontsi.Add(fs, Font.MakeFontFromFile(path));
                        }
                        else
                        {
                            if (!fml.InternalFonts.ContainsKey(fs))
                                fml.InternalFonts.Add(fs, Font.MakeFontFromFile(path));
                        }
                    }
                };
            // The separator before each suffix keeps the weights apart. With extra "-",
            // "roboto-extrabold" ends with "-extrabold" but not with "-bold". "roboto-bolditalic"
            // takes the italic branch and matches only "-bolditalic", giving Bold italic, while a
            // bare "-italic" maps to Regular italic.
            if (subj.EndsWith("italic"))
            {
                if (subj.EndsWith($"{extra}thinitalic"))
                    addFont(FontSize.Thin, true);
                if (subj.EndsWith($"{extra}extralightitalic"))
                    addFont(FontSize.ExtraLight, true);
                if (subj.EndsWith($"{extra}lightitalic"))
                    addFont(FontSize.Light, true);
                if (subj.EndsWith($"{extra}italic"))
                    addFont(FontSize.Regular, true);
                if (subj.EndsWith($"{extra}mediumitalic"))
                    addFont(FontSize.Medium, true);
                if (subj.EndsWith($"{extra}semibolditalic"))
                    addFont(FontSize.SemiBold, true);
                if (subj.EndsWith($"{extra}bolditalic"))
                    addFont(FontSize.Bold, true);
                if (subj.EndsWith($"{extra}extrabolditalic"))
                    addFont(FontSize.ExtraBold, true);
                if (subj.EndsWith($"{extra}blackitalic"))
                    addFont(FontSize.Black, true);
            }
            else
            {
                if (subj.EndsWith($"{extra}thin"))
                    addFont(FontSize.Thin);
                if (subj.EndsWith($"{extra}extralight"))
                    addFont(FontSize.ExtraLight);
                if (subj.EndsWith($"{extra}light"))
                    addFont(FontSize.Light);
                if (subj.EndsWith($"{extra}regular"))
                    addFont(FontSize.Regular);
                if (subj.EndsWith($"{extra}medium"))
                    addFont(FontSize.Medium);
                if (subj.EndsWith($"{extra}semibold"))
                    addFont(FontSize.SemiBold);
                if (subj.EndsWith($"{extra}bold"))
                    addFont(FontSize.Bold);
                if (subj.EndsWith($"{extra}extrabold"))
                    addFont(FontSize.ExtraBold);
                if (subj.EndsWith($"{extra}black"))
                    addFont(FontSize.Black);
            }
        }
        // The caller's stream is disposed here, so it cannot be reused after loading.
        FamilyZip.Dispose();
        return fml;
    }

    public static Task<FontFamily> LoadFontFamily(string Dir, string Family, string extra = "-")
    {
        var zip = new MemoryStream();
        ZipFile.CreateFromDirectory(Dir, zip);
        // Rewinds the stream written by CreateFromDirectory so the archive reader starts at its
        // beginning.
        zip.Position = 0;
        return LoadFontFamilyTask(zip, Family, extra);
    }

    /// <summary>
    /// Upright faces keyed by weight; InternalFontsi holds the italic faces.
    /// </summary>
    internal Dictionary<FontSize, Font> InternalFonts = new Dictionary<FontSize, Font>();
    internal Dictionary<FontSize, Font> InternalFontsi = new Dictionary<FontSize, Font>();
}
