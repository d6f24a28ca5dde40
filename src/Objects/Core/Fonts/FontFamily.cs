/*
 * Loads a font family from a zip of font files, sorting each entry into an upright or italic
 * weight by the suffix of its lower-cased file name. Matching entries are turned into Font objects
 * either straight from memory or by extracting them under FontPath first, depending on the static
 * MemoryFont switch. Every loaded family is also added to the static AllFams list. The directory
 * overload zips the folder in memory and then feeds it through the same path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using GraphicsManager.Enums;

namespace GraphicsManager.Objects.Core.Fonts
{
    /// <summary>
    /// A FontFamily for a <see cref="FontInteraction"/>
    /// </summary>
    public class FontFamily
    {
        /// <summary>
        /// Upright faces keyed by weight; InternalFontsi below holds the italic ones. Each weight
        /// holds at most one face per dictionary.
        /// </summary>
        internal Dictionary<FontSize, Font> InternalFonts = [];
        internal Dictionary<FontSize, Font> InternalFontsi = [];

        private FontSize fs;
        
        /// <summary>
        /// The name of the Family
        /// </summary>
        public required string Family { get; init; }

        /// <see cref="FontInteraction.ReloadUI"/>
        public event Func<Task> ReloadUI;

        /// <summary>
        /// <see cref="LoadFontFamilyTask(Stream, string, string)"/>
        /// </summary>
        /// <param name="FamilyZip"><see cref="LoadFontFamilyTask(Stream, string, string)"/></param>
        /// <param name="Family"><see cref="LoadFontFamilyTask(Stream, string, string)"/></param>
        /// <param name="extra"><see cref="LoadFontFamilyTask(Stream, string, string)"/></param>
        /// <returns><see cref="LoadFontFamilyTask(Stream, string, string)"/></returns>
        public static Task<FontFamily> LoadFontFamilyTask(Stream FamilyZip, string Family, string extra = "-") => Task.FromResult(LoadFontFamily(FamilyZip, Family, extra));

        /// <summary>
        /// Method to Load a FontFamily from a <see langword="System.IO.Stream"/>
        /// </summary>
        /// <param name="FamilyZip"><see langword="System.IO.Stream"/> as ZipFile with all Fontfiles<br/>The Files need to be named as in the font release</param>
        /// <param name="Family">The name of the family</param>
        /// <param name="extra">Extra Names inside of the Font</param>
        /// <returns>the Loaded/Added FontFamily</returns>
        public static FontFamily LoadFontFamily(Stream FamilyZip, string Family, string extra = "-")
        {
            // Lower-cased to match the lower-cased entry names, so suffix matching ignores case.
            extra = extra.ToLower();
            var tmp = new { Family, f = new FontFamily { Family = Family } };
            // The family is registered before any entry is read, so it stays in AllFams even if a
            // later entry throws.
            AllFams.Add(tmp.f);
            using var zip = new ZipArchive(FamilyZip, ZipArchiveMode.Read, false);
            foreach (var font in zip.Entries)
            {
                var name = Path.GetFileNameWithoutExtension(font.Name.ToLower());
                // With the default "-", the separator keeps suffixes apart: "roboto-bolditalic"
                // ends with "-bolditalic" but not with "-italic" or "-extrabolditalic", so it
                // yields only Bold italic. An entry matching no suffix is ignored.
                if (name.EndsWith("italic"))
                {
                    if (name.EndsWith(extra + "thinitalic"))
                        AddFont(FontSize.Thin, true);
                    if (name.EndsWith(extra + "extralightitalic"))
                        AddFont(FontSize.ExtraLight, true);
                    if (name.EndsWith(extra + "lightitalic"))
                        AddFont(FontSize.Light, true);
                    if (name.EndsWith(extra + "italic"))
                        AddFont(FontSize.Regular, true);
                    if (name.EndsWith(extra + "mediumitalic"))
                        AddFont(FontSize.Medium, true);
                    if (name.EndsWith(extra + "semibolditalic"))
                        AddFont(FontSize.SemiBold, true);
                    if (name.EndsWith(extra + "bolditalic"))
                        AddFont(FontSize.Bold, true);
                    if (name.EndsWith(extra + "extrabolditalic"))
                        AddFont(FontSize.ExtraBold, true);
                    if (name.EndsWith(extra + "blackitalic"))
                        AddFont(FontSize.Black, true);

                    // Italic names skip the upright checks, since "-bolditalic" would otherwise be
                    // tested against upright suffixes too.
                    continue;
                }

                if (name.EndsWith(extra + "thin"))
                    AddFont(FontSize.Thin, false);
                if (name.EndsWith(extra + "extralight"))
                    AddFont(FontSize.ExtraLight, false);
                if (name.EndsWith(extra + "light"))
                    AddFont(FontSize.Light, false);
                if (name.EndsWith(extra + "regular"))
                    AddFont(FontSize.Regular, false);
                if (name.EndsWith(extra + "medium"))
                    AddFont(FontSize.Medium, false);
                if (name.EndsWith(extra + "semibold"))
                    AddFont(FontSize.SemiBold, false);
                if (name.EndsWith(extra + "bold"))
                    AddFont(FontSize.Bold, false);
                if (name.EndsWith(extra + "extrabold"))
                    AddFont(FontSize.ExtraBold, false);
                if (name.EndsWith(extra + "black"))
                    AddFont(FontSize.Black, false);

                // Local function capturing the current zip entry and the new family.
                void AddFont(FontSize s, bool i = false)
                {
                    // MemoryFont keeps the font bytes in memory; otherwise the entry is extracted
                    // to a file and loaded from its path.
                    if (MemoryFont)
                    {
                        using var fils = font.Open();
                        using var fil = new MemoryStream();
                        // The entry stream is copied into a MemoryStream to get a byte array for
                        // MakeFontFromByteArray.
                        fils.CopyTo(fil);
                        var f = fil.ToArray();

                        if (i)
                        {
                            // Dictionary.Add throws on a duplicate key, so the first entry for a
                            // weight wins and later ones are dropped, even though their bytes were
                            // already read.
                            if (!tmp.f.InternalFontsi.ContainsKey(s))
                                tmp.f.InternalFontsi.Add(s, Font.MakeFontFromByteArray(f));                    
                        }
                        else
                        {
                            if (!tmp.f.InternalFonts.ContainsKey(s))
                                tmp.f.InternalFonts.Add(s, Font.MakeFontFromByteArray(f));
                        }
                        
                        return;
                    }

                    
                    // Builds FontPath/GM_Familys/<Family>, creating each missing level in turn.
                    var Path = FontPath;
                    if (!Directory.Exists(Path)) Directory.CreateDirectory(Path);
                    Path = System.IO.Path.Combine(Path, "GM_Familys");
                    if (!Directory.Exists(Path)) Directory.CreateDirectory(Path);
                    Path = System.IO.Path.Combine(Path, tmp.Family);
                    if (!Directory.Exists(Path)) Directory.CreateDirectory(Path);

                    // A random file name keeps repeated loads of the same family from colliding.
                    // Extraction overwrites any existing file.
                    Path = System.IO.Path.Combine(Path, System.IO.Path.GetRandomFileName());
                    font.ExtractToFile(Path, true);

                    if (i)
                    {
                        if (!tmp.f.InternalFontsi.ContainsKey(s))
                        {
                            tmp.f.InternalFontsi.Add(s, Font.MakeFontFromFile(Path));
                        }
                    }
                    else
                    {
                        if (!tmp.f.InternalFonts.ContainsKey(s))
                            tmp.f.InternalFonts.Add(s, Font.MakeFontFromFile(Path));
                    }
                }
            }

            // The caller's stream is disposed here, so it cannot be reused after loading.
            FamilyZip.Dispose();
            return tmp.f;
        }

        /// <summary>
        /// Returns an already-completed task; the zipping and loading both run synchronously on the
        /// calling thread.
        /// </summary>
        public static Task<FontFamily> LoadFontFamily(string Dir, string Family, string extra = "-")
        {
            var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(Dir, zip);
            // Rewinds after writing so ZipArchive reads the archive from its start.
            zip.Position = 0;
            return LoadFontFamilyTask(zip, Family, extra);
        }

        /// <summary>
        /// Private, so families come only from the loaders, which set the required Family.
        /// </summary>
        private FontFamily() { }

        private static uint index = 0;

        /// <summary>
        /// Read on each entry, so it affects every load that runs after it is set.
        /// </summary>
        public static bool MemoryFont;

        /// <summary>
        /// Root directory for extracted font files when MemoryFont is false; defaults to the system
        /// temp folder.
        /// </summary>
        public static string FontPath = System.IO.Path.GetTempPath();
        internal static List<FontFamily> AllFams = [];
    }
}
