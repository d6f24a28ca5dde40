/*
 * Draws a bar whose inner rectangle fills in proportion to ProgressValue out of MaxProgressValue.
 * Each constructor adds that rectangle as the only child, anchored on all sides. Setting
 * ProgressValue, MaxProgressValue, ProgressGap or Size resizes the fill at once through
 * UpdateProgress, unless UpdateOnDraw is set. In that case Draw resizes it just before the base
 * draw.
 */
using System;
using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;
namespace GraphicsManager.Objects;

public class ProgressBar : ParentBase
{
    private Rectangle ProgresRct;
    public Color4 ProgressColor
    {
        get { return ProgresRct.BackgroundColor; }
        set { ProgresRct.BackgroundColor = value; }
    }
    /// <summary>
    /// Current value; both value setters keep it no greater than mpv.
    /// </summary>
    private ulong pv = 0;
    private ulong mpv = 100;
    private uint gap = 5;
    public bool UpdateOnDraw { get; set; } = false;

    public ProgressBar() : base(null)
    {
        ProgresRct = new Rectangle()
        {
            IgnoreHover = true,
            BackgroundColor = Color4.Green,
            Anchor = Enums.ObjectAnchor.All
        };
        this.Controls.Add(ProgresRct);
    }

    public ProgressBar(Texture Background, Texture Progress) : base(Background)
    {
        ProgresRct = new Rectangle(Progress)
        {
            IgnoreHover = true,
            BackgroundColor = Color4.Green,
            TextureDisplay = Enums.TextureDisplay.ProgressHorizontalCenter,
            Anchor = Enums.ObjectAnchor.All
        };
        this.TextureDisplay = Enums.TextureDisplay.VerticalCenter;
        this.Controls.Add(ProgresRct);
    }

    /// <summary>
    /// The single texture is used for both the frame and the fill.
    /// </summary>
    public ProgressBar(Texture Background) : base(Background)
    {
        ProgresRct = new Rectangle(Background)
        {
            IgnoreHover = true,
            BackgroundColor = Color4.Green,
            TextureDisplay = Enums.TextureDisplay.ProgressHorizontalCenter,
            Anchor = Enums.ObjectAnchor.All
        };
        this.TextureDisplay = Enums.TextureDisplay.VerticalCenter;
        this.Controls.Add(ProgresRct);
    }

    public Shader InnerShader
    {
        get { return ProgresRct.Shader; }
        set { ProgresRct.Shader = value; }
    }

    public override Vector2i Size
    {
        get { return base.Size; }
        set
        {
            base.Size = value;
            if (!UpdateOnDraw)
            {
                UpdateProgress();
            }
        }
    }

    public override Vector2i Location
    {
        get => base.Location;
        set
        {
            base.Location = value;
        }
    }

    public ulong MaxProgressValue
    {
        get => mpv;
        set
        {
            mpv = value;
            // Lowering the maximum clamps the current value; for example, pv 80 with a new maximum
            // of 50 becomes 50.
            if (pv > mpv) pv = mpv;
            if (!UpdateOnDraw)
            {
                UpdateProgress();
            }
        }
    }

    public ulong ProgressValue
    {
        get => pv;
        set
        {
            if (value > MaxProgressValue)
            {
                pv = MaxProgressValue;
            }
            else
            {
                pv = value;
            }

            if (!UpdateOnDraw)
            {
                UpdateProgress();
            }
        }
    }

    public uint ProgressGap
    {
        get => gap;
        set
        {
            gap = value;
            if (!UpdateOnDraw)
            {
                UpdateProgress();
            }
        }
    }

    public override void Draw(int x, int y, int sx, int sy, int sw, int sh)
    {
        if (UpdateOnDraw)
        {
            // BlockDraw stays true only while the fill is resized, and is cleared before base.Draw
            // runs.
            BlockDraw = true;
            UpdateProgress();
            BlockDraw = false;
        }

        base.Draw(x, y, sx, sy, sw, sh);
    }

    /// <summary>
    /// The fill width is the inner width (Size.X less one gap on each side) times the fraction
    /// done; for example, Size.X 210, gap 5 and value 50 of 100 give 200 * 0.5 = 100 pixels. The
    /// cast to long keeps Size.X minus two unsigned gaps from wrapping when the bar is narrower
    /// than both gaps.
    /// </summary>
    public void UpdateProgress()
    {
        var per = (double)ProgressValue / MaxProgressValue;
        var SizeX = (long)Size.X - gap - gap;
        // Position and height are set only when the fill is not at the gap offset, which is true
        // on the first update and after ProgressGap changes. Otherwise only the width changes and
        // the current height is kept.
        if (ProgresRct.Location.X != gap)
        {
            ProgresRct.Location = new Vector2i((int)gap, (int)gap);
            ProgresRct.Size = new Vector2i((int)(SizeX * per), (int)((long)Size.Y - gap - gap));
        }
        else
        {
            ProgresRct.Size = new Vector2i((int)(SizeX * per), ProgresRct.Size.Y);
        }
    }
}
