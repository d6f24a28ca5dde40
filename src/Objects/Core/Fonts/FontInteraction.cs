using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GraphicsManager.Enums;
using SharpFont;

namespace GraphicsManager.Objects.Core.Fonts
{
    /// <summary>
    /// A Class to interacke with Fonts
    /// </summary>
    public class FontInteraction
    {
        /// <summary>
        /// Knows all Internal Family Fonts
        /// </summary>
        internal List<Face> _Faces = [];
        
        /// <summary>
        /// The Clone function of this FontInteraction Class
        /// </summary>
        /// <returns>the Cloned Class</returns>
        public FontInteraction Clone()
        {
            // MemberwiseClone shares CurrentFonts and the ReloadUI subscribers with the original.
            // The shared array is never written in place: Italic clones it first and FontSize
            // replaces it.
            var clone = (FontInteraction)MemberwiseClone();
            // The clone gets a separate list, so AddFamily on the clone does not change the
            // original.
            clone.Families_ = [.. Families_];
            return clone;
        }

        /// <summary>
        /// The Fonts to use for rendering
        /// </summary>
        public Font[] CurrentFonts { get; private set; }

        internal List<FontFamily> Families_ { get; private set; } = [];

        /// <summary>
        /// The Families to use for rendering
        /// </summary>
        public IReadOnlyList<FontFamily> Families => Families_.AsReadOnly();

        /// <summary>
        /// Adds a Font to the system for rendering and update the rendering
        /// </summary>
        /// <param name="Family">The Family to add</param>
        public void AddFamily(FontFamily Family)
        {
            Families_.Add(Family);
            
            // Reassigning rebuilds CurrentFonts for the new family count. It re-resolves from the
            // weight already picked, not the one first requested.
            FontSize = FontSize;
        }
        
        /// <summary>
        /// Loads Font Interaction with a Family and sets the Size to Regular
        /// </summary>
        /// <param name="family">the Font to load</param>
        /// <returns>the Font to use</returns>
        public static FontInteraction Load(FontFamily family) => new(family) { FontSize = FontSize.Regular };

        /// <summary>
        /// Load sets FontSize right after this, and until then CurrentFonts is null.
        /// </summary>
        private FontInteraction(FontFamily Family) => Families_.Add(Family);

        private uint ph = 12;
        /// <summary>
        /// the font height in pixel
        /// </summary>
        public uint PixelHeight
        {
            get => ph;
            set
            {
                ph = value;
                // The task returned by ReloadUI is not awaited.
                ReloadUI?.Invoke();
            }
        }

        private uint epx = 0;
        public uint ExtraLinePixels
        {
            get => epx;
            set
            {
                epx = value;
                ReloadUI?.Invoke();
            }
        }

        private bool i;
        /// <summary>
        /// if true other fallback fonts will be used
        /// </summary>
        public bool Italic
        {
            get => i;
            set
            {
                if (i != value)
                {
                    CurrentFonts = (Font[])CurrentFonts.Clone();
                    for (int j = 0; j < Families_.Count; j++)
                    {
                        if (value)
                        {
                            // The flag only changes when some family has the current weight in the
                            // requested style. Families without it keep their previous font.
                            if (Families_[j].InternalFontsi.TryGetValue(FontSize, out _))
                            {
                                i = value;
                                CurrentFonts[j] = Families_[j].InternalFontsi[fs];
                                ReloadUI?.Invoke();
                            }
                        }
                        else
                        {
                            if (Families_[j].InternalFonts.TryGetValue(FontSize, out _))
                            {
                                i = value;
                                CurrentFonts[j] = Families_[j].InternalFonts[fs];
                                ReloadUI?.Invoke();
                            }
                        }
                    }
                }
            }
        }

        private FontSize fs;
        /// <summary>
        /// The internal fontsize to use
        /// </summary>
        public FontSize FontSize
        {
            get => fs;
            set
            {
                // Italic uses the italic set, and so does a family with no upright fonts. A family
                // whose two dictionaries are both empty makes GetClosest throw.
                CurrentFonts = new Font[Families_.Count];
                // backwards, so that fs keeps the weight picked for the first family
                for (int j = Families_.Count - 1; j >= 0; j--)
                    CurrentFonts[j] = ((Italic || Families_[j].InternalFonts.Count == 0) && Families_[j].InternalFontsi.Count > 0 ? GetClosest(Families_[j].InternalFontsi, value, out fs) : GetClosest(Families_[j].InternalFonts, value, out fs));

                ReloadUI?.Invoke();
            }
        }

        /// <see cref="FontFamily.ReloadUI"/>
        public event Func<Task> ReloadUI;
        
        private static Tuple<string, Font> GetClosest(Dictionary<FontSize, Tuple<string, Font>> thisList, FontSize thisValue, out FontSize fs)
        {
            // This picks the weight numerically nearest to the request, and on a tie the one
            // enumerated first. First throws InvalidOperationException on an empty dictionary.
            var closest = thisList.Keys.OrderBy(k => Math.Abs((short)k - (short)thisValue)).First();
            fs = closest;
            return thisList[closest];
        }
        
        private static Tuple<MemoryStream, Font> GetClosest(Dictionary<FontSize, Tuple<MemoryStream, Font>> thisList, FontSize thisValue, out FontSize fs)
        {
            var closest = thisList.Keys.OrderBy(k => Math.Abs((short)k - (short)thisValue)).First();
            fs = closest;
            return thisList[closest];
        }
        
        private static Font GetClosest(Dictionary<FontSize, Font> thisList, FontSize thisValue, out FontSize fs)
        {
            var closest = thisList.Keys.OrderBy(k => Math.Abs((short)k - (short)thisValue)).First();
            fs = closest;
            return thisList[closest];
        }
    }
}
