/*
 * For each family in a list, selects the loaded face closest to a requested weight and italic
 * state, keeping each pick in CurrentFonts at its family's index. Changing the weight, italic
 * state, pixel height or extra line spacing raises ReloadUI, and the task it returns is not
 * awaited. Load sets the weight to Regular, so CurrentFonts exists before Italic is used.
 * AddFamily rebuilds the picks for the longer family list.
 */
using GraphicsManager.Enums;
using SharpFont;
using System;

namespace GraphicsManager.Objects.Core;
public class FontInteraction
{
    private FontSize fs;
    private bool i;
    private uint epx = 0;
    public Font[] CurrentFonts { get; private set; }
    public event Func<Task> ReloadUI;
    public IReadOnlyList<FontFamily> Families => Families_.AsReadOnly();

    public FontInteraction Clone()
    {
        // MemberwiseClone shares CurrentFonts and the family list. The list is copied so AddFamily
        // on the clone leaves the original alone, and the shared array is replaced on the clone's
        // next change.
        var clone = (FontInteraction)this.MemberwiseClone();
        clone.Families_ = new(Families_);
        return clone;
    }

    public static FontInteraction Load(FontFamily family)
    {
        return new FontInteraction(family) { FontSize = FontSize.Regular };
    }

    private uint ph = 12;

    internal List<Face> _Faces = new();
    internal List<FontFamily> Families_ { get; private set; } = new();

    private FontInteraction(FontFamily Family)
    {
        Families_.Add(Family);
    }

    public void AddFamily(FontFamily Family)
    {
        Families_.Add(Family);
        // Self-assignment reruns the setter, rebuilding CurrentFonts with one entry per family,
        // including the new one.
        FontSize = FontSize;
    }

    public uint PixelHeight
    {
        get => ph;
        set
        {
            ph = value;
            if (ReloadUI != null)
                ReloadUI();
        }
    }

    public uint ExtraLinePixels
    {
        get => epx;
        set
        {
            epx = value;
            if (ReloadUI != null)
                ReloadUI();
        }
    }

    public bool Italic
    {
        get => i;
        set
        {
            if (i != value)
            {
                // The array is copied before it is written, so a clone still holding the old array
                // keeps its fonts.
                CurrentFonts = (Font[])CurrentFonts.Clone();
                for (int l = 0; l < Families_.Count; l++)
                {
                    if (value)
                    {
                        // i changes only when some family has the current weight in the wanted
                        // table. Families without it keep their font, and ReloadUI can fire once
                        // per matching family.
                        if (Families_[l].InternalFontsi.TryGetValue(FontSize, out _))
                        {
                            i = value;
                            CurrentFonts[l] = Families_[l].InternalFontsi[fs];
                            if (ReloadUI != null)
                                ReloadUI();
                        }
                    }
                    else if (Families_[l].InternalFonts.TryGetValue(FontSize, out _))
                    {
                        i = value;
                        CurrentFonts[l] = Families_[l].InternalFonts[fs];
                        if (ReloadUI != null)
                            ReloadUI();
                    }
                }
            }
        }
    }

    private static Tuple<string, Font> GetClosest(Dictionary<FontSize, Tuple<string, Font>> thisList, FontSize thisValue, out FontSize fs)
    {

        // Picks the key with the smallest numeric distance to the requested weight. A tie goes to
        // whichever key enumerates first, and an empty table makes First throw.
        var nearest = thisList.Keys.OrderBy(k => Math.Abs((byte)k - (byte)thisValue)).First();
        fs = nearest;
        return thisList[nearest];
    }

    private static Tuple<MemoryStream, Font> GetClosest(Dictionary<FontSize, Tuple<MemoryStream, Font>> thisList, FontSize thisValue, out FontSize fs)
    {

        var nearest = thisList.Keys.OrderBy(k => Math.Abs((byte)k - (byte)thisValue)).First();
        fs = nearest;
        return thisList[nearest];
    }

    private static Font GetClosest(Dictionary<FontSize, Font> thisList, FontSize thisValue, out FontSize fs)
    {

        var nearest = thisList.Keys.OrderBy(k => Math.Abs((byte)k - (byte)thisValue)).First();
        fs = nearest;
        return thisList[nearest];
    }
    public FontSize FontSize
    {
        get => fs;
        set
        {
            CurrentFonts = new Font[Families_.Count];
            for (int l = 0; l < Families_.Count; l++)
            {
                // The italic table is searched when Italic is set or the family has no upright
                // faces, provided it has italic faces; otherwise the upright table is searched.
                CurrentFonts[l] = GetClosest((Italic || Families_[l].InternalFonts.Count == 0) && Families_[l].InternalFontsi.Count > 0 ? Families_[l].InternalFontsi : Families_[l].InternalFonts, value, out FontSize w);
                // fs records the weight actually found in the first family, so reading FontSize
                // can return a different value from the one assigned.
                if (l == 0)
                    fs = w;
            }
            if (ReloadUI != null)
                ReloadUI();
        }
    }
}
