/*
 * Lists the font files in the system Fonts folder that load as a font: each file is loaded into a
 * fresh PrivateFontCollection, and its path is kept only if at least one family results.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Drawing.Text;

namespace GraphicsManager.Classes
{
    internal class WindowsOnly
    {
        internal static List<string> GetFilesForFont()
        {
            var fontFiles = new Dictionary<string, List<string>>();
            var fontFilesList = new List<string>();

            // Only top-level files of the folder are returned, with no ordering guaranteed.
            string[] files = System.IO.Directory.GetFiles(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts));

            foreach (var fontPath in files)
            {
                // To get font family name from font file path get fontFamily.Name
                using var pfc = new PrivateFontCollection();
                // A file that throws while loading is skipped, so one bad file does not stop the
                // scan.
                try
                {
                    if (File.Exists(fontPath))
                        pfc.AddFontFile(fontPath);
                }
                catch (Exception)
                {
                    continue;
                }

                if (pfc.Families.Any())
                {
                    string fontFamilyName = pfc.Families[0].Name;

                    if (!fontFiles.TryGetValue(fontFamilyName, out var temp))
                    {
                        temp = new List<string>();
                        fontFiles[fontFamilyName] = temp;
                    }

                    // Each path is added at most once, because each file is visited once.
                    fontFilesList.Add(fontPath);
                    temp.Add(fontPath);
                }
            }

            return fontFilesList;
        }
    }
}
