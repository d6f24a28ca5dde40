/*
 * Shows how far ProgressValue is toward MaxProgressValue by sizing an inner rectangle inside the
 * bar. The inner width comes from GetInternalocation, which scales the value to the bar width less
 * the left and right DrawingGap. UpdateProgress applies that width whenever Size or
 * MaxProgressValue is set, or on each Draw instead when UpdateOnDraw is on.
 */
using System.Numerics;

using GraphicsManager.Enums;
using GraphicsManager.Objects.Core;

using OpenTK.Mathematics;

namespace GraphicsManager.Objects;

public partial class ProgressBar<TNumber> : ParentBase where TNumber : INumber<TNumber> {
    public ProgressBar() : base(null) {
        // The inner rectangle is excluded from hover and anchored on every side.
        ProgresRct = new Rectangle() { IgnoreHover = true, BackgroundColor = Color4.Green, Anchor = ObjectAnchor.All };
        this.Controls.Add(ProgresRct);
    }

    public ProgressBar(Texture Background, Texture Progress) : base(Background) {
        // With textures, the background is drawn vertically centred and the progress texture uses
        // the horizontal progress display mode.
        ProgresRct = new Rectangle(Progress) { IgnoreHover = true, BackgroundColor = Color4.Green, TextureDisplay = TextureDisplay.ProgressHorizontalCenter, Anchor = ObjectAnchor.All };
        this.TextureDisplay = TextureDisplay.VerticalCenter;
        this.Controls.Add(ProgresRct);
    }

    public ProgressBar(Texture Background) : this(Background, Background) {
    }

    /// <summary>
    /// the width in pixels that <paramref name="Value"/> fills inside the bar; a DrawingGap that is ignored is not taken off
    /// </summary>
    public int GetInternalocation(TNumber Value, bool IgnoreStart = false, bool IgnoreEnd = false) {
        if (DisallowAboveMax && Value > MaxProgressValue) {
            Value = MaxProgressValue;
        }

        // For example, width 200 with gaps of 10 left and 10 right gives 180, and a value of 25
        // out of 100 gives 45. A zero maximum yields 0. Without DisallowAboveMax, a value over the
        // maximum yields more than the available width.
        int w = Size.X - (IgnoreStart ? 0 : DrawingGap.X) - (IgnoreEnd ? 0 : DrawingGap.Z);
        return TNumber.IsZero(MaxProgressValue) ? 0 : (int)(w * double.CreateTruncating(Value) / double.CreateTruncating(MaxProgressValue));
    }

    public Color4 ProgressColor {
        get => this.ProgresRct.BackgroundColor;
        set => this.ProgresRct.BackgroundColor = value;
    }

    public bool UpdateOnDraw { get; set; } = false;

    private Rectangle ProgresRct;

    public Shader InnerShader {
        get => this.ProgresRct.Shader;
        set => this.ProgresRct.Shader = value;
    }

    public override Vector2i Size {
        get => base.Size;
        set {
            base.Size = value;
            if (!UpdateOnDraw) {
                UpdateProgress();
            }
        }
    }

    public override Vector2i Location {
        get => base.Location;
        set {
            base.Location = value;
        }
    }

    public TNumber mpv;

    public TNumber MaxProgressValue {
        get => mpv;
        set {
            mpv = value;
            if (!UpdateOnDraw) {
                UpdateProgress();
            }
        }
    }

    public bool DisallowAboveMax { get; set; } = false;

    public TNumber pv;

    public TNumber ProgressValue {
        get => pv;
    }

    public Vector2i ProgressGap;

    public Vector4i DrawingGap;

    public override void Draw(int x, int y, int sx, int sy, int sw, int sh) {
        // BlockDraw is raised around the update so that the inner rectangle's resize is made
        // without requesting another draw in the middle of this one.
        if (UpdateOnDraw) {
            BlockDraw = true;
            UpdateProgress();
            BlockDraw = false;
        }

        base.Draw(x, y, sx, sy, sw, sh);
    }

    /// <summary>
    /// Adds back the left gap, giving the x of Value measured from the bar's own left edge, for
    /// example 45 + 10 = 55.
    /// </summary>
    public int GetParentLocation(TNumber Value, bool IgnoreStart = false, bool IgnoreEnd = false) {
        return GetInternalocation(Value, IgnoreStart, IgnoreEnd) + DrawingGap.X;
    }

    public void UpdateProgress() {
        int t = GetInternalocation(this.ProgressValue);
        // The inner rectangle is moved to the gap origin only when it is out of place, and then
        // its height is also set to the bar height less the top and bottom gaps. Otherwise only
        // its width changes.
        if (this.ProgresRct.Location.X != DrawingGap.X || this.ProgresRct.Location.Y != DrawingGap.Y) {
            this.ProgresRct.Location = new Vector2i(DrawingGap.X, DrawingGap.Y);
            this.ProgresRct.Size = new Vector2i(t, this.Size.Y - DrawingGap.Y - DrawingGap.W);
        } else {
            this.ProgresRct.Size = new Vector2i(t, ProgresRct.Size.Y);
        }
    }
}
