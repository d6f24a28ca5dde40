using GraphicsManager.Enums;
using SharpFont;
using System.IO.Compression;

namespace GraphicsManager.Objects.Core;

public class FontFamily
{
    private static uint index = 0;
    public static string FontPath = Path.GetTempPath();

    internal static List<FontFamily> AllFams = new();

    public static bool MemoryFont = false;

    private FontSize fs;

    private FontFamily() { }
    public required string Family { get; init; }

    public event Func<Task> ReloadUI;

    public static Task<FontFamily> LoadFontFamilyTask(Stream FamilyZip, string Family, string extra = "-")
    {
        return Task.FromResult(LoadFontFamily(FamilyZip, Family, extra));
    }

    public static FontFamily LoadFontFamily(Stream FamilyZip, string Family, string extra = "-")
    {
        extra = extra.ToLower();
        var fml = new FontFamily() { Family = Family };
        AllFams.Add(fml);
        using var fo = new ZipArchive(FamilyZip, ZipArchiveMode.Read, false);
        foreach(ZipArchiveEntry f in fo.Entries)
        {
            string subj = f.Name.ToLower();
            subj = Path.GetFileNameWithoutExtension(subj);
            var fst = (FontSize fs, bool i = false) =>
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
                        var pathhyu = FontPath;
                        if (!Directory.Exists(pathhyu))
                        {
                            Directory.CreateDirectory(pathhyu);
                        }
                        pathhyu = Path.Combine(pathhyu, "GM_Familys");
                        if (!Directory.Exists(pathhyu))
                        {
                            Directory.CreateDirectory(pathhyu);
                        }
                        pathhyu = Path.Combine(pathhyu, fml.Family);
                        if (!Directory.Exists(pathhyu))
                        {
                            Directory.CreateDirectory(pathhyu);
                        }
                        pathhyu = Path.Combine(pathhyu, Path.GetRandomFileName());
                        f.ExtractToFile(pathhyu, true);
                        if (i)
                        {
                            if (!fml.InternalFontsi.ContainsKey(fs))
                                fml.InternalFontsi.Add(fs, Font.MakeFontFromFile(pathhyu));
                        }
                        else
                        {
                            if (!fml.InternalFonts.ContainsKey(fs))
                                fml.InternalFonts.Add(fs, Font.MakeFontFromFile(pathhyu));
                        }
                    }
                };
            if (subj.EndsWith("italic"))
            {
                if (subj.EndsWith($"{extra}thinitalic"))
                    fst(FontSize.Thin, true);
                if (subj.EndsWith($"{extra}extralightitalic"))
                    fst(FontSize.ExtraLight, true);
                if (subj.EndsWith($"{extra}lightitalic"))
                    fst(FontSize.Light, true);
                if (subj.EndsWith($"{extra}italic"))
                    fst(FontSize.Regular, true);
                if (subj.EndsWith($"{extra}mediumitalic"))
                    fst(FontSize.Medium, true);
                if (subj.EndsWith($"{extra}semibolditalic"))
                    fst(FontSize.SemiBold, true);
                if (subj.EndsWith($"{extra}bolditalic"))
                    fst(FontSize.Bold, true);
                if (subj.EndsWith($"{extra}extrabolditalic"))
                    fst(FontSize.ExtraBold, true);
                if (subj.EndsWith($"{extra}blackitalic"))
                    fst(FontSize.Black, true);
            }
            else
            {
                if (subj.EndsWith($"{extra}thin"))
                    fst(FontSize.Thin);
                if (subj.EndsWith($"{extra}extralight"))
                    fst(FontSize.ExtraLight);
                if (subj.EndsWith($"{extra}light"))
                    fst(FontSize.Light);
                if (subj.EndsWith($"{extra}regular"))
                    fst(FontSize.Regular);
                if (subj.EndsWith($"{extra}medium"))
                    fst(FontSize.Medium);
                if (subj.EndsWith($"{extra}semibold"))
                    fst(FontSize.SemiBold);
                if (subj.EndsWith($"{extra}bold"))
                    fst(FontSize.Bold);
                if (subj.EndsWith($"{extra}extrabold"))
                    fst(FontSize.ExtraBold);
                if (subj.EndsWith($"{extra}black"))
                    fst(FontSize.Black);
            }
        }
        FamilyZip.Dispose();
        return fml;
    }

    public static Task<FontFamily> LoadFontFamily(string Dir, string Family, string extra = "-")
    {
        var zip = new MemoryStream();
        ZipFile.CreateFromDirectory(Dir, zip);
        zip.Position = 0;
        return LoadFontFamilyTask(zip, Family, extra);
    }

    internal Dictionary<FontSize, Font> InternalFonts = new Dictionary<FontSize, Font>();
    internal Dictionary<FontSize, Font> InternalFontsi = new Dictionary<FontSize, Font>();
}
