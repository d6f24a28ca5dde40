/*
 * A textured rectangle with a label centred on it, which the button keeps in step itself. It
 * recentres the label on every resize and move, passes visibility on to it, and draws it after the
 * rectangle so the text lies on top. Cleaning the button also cleans the label.
 */
using System.Diagnostics.CodeAnalysis;

using GraphicsManager.Interfaces;
using GraphicsManager.Objects.Core;

using OpenTK.Mathematics;

namespace GraphicsManager.Objects;

public class RoundedButton : Rectangle {
    internal Label _label;

    public RoundedButton(Texture t, FontFamily family) : base(t) {
        _label = new(family);
    }

    public RoundedButton(Texture t, FontInteraction family) : base(t) {
        _label = new(family);
    }

    public FontInteraction Font => _label.Font;

    public string Text {
        get => _label.Text;
        set => _label.Text = value;
    }

    public override void SetSize(int w, int h, bool UpdateOpenGLCords = true, bool TrigerSizeEvent = true, bool TrigerParentSizeEvent = true, bool TryDraw = true, bool UpdateDistance = false) {
        base.SetSize(w, h, UpdateOpenGLCords, TrigerSizeEvent, TrigerParentSizeEvent, TryDraw, UpdateDistance);
        // Centring uses integer halves: location X 50, width 100 and label width 40 give 50 + 50 -
        // 20 = 80.
        _label.Location = new Vector2i((Location.X + ((w / 2) - (_label.Size.X / 2))),
                                       (Location.Y + ((h / 2) - (_label.Size.Y / 2))));
    }

    public override void SetLocation(int x, int y) {
        base.SetLocation(x, y);
        _label.Location = new Vector2i((x + ((Size.X / 2) - (_label.Size.X / 2))),
                                       (y + ((Size.Y / 2) - (_label.Size.Y / 2))));
    }

    public Color4 FontColor {
        get => _label.Color;
        set => _label.Color = value;
    }

    public override bool Visible {
        get => base.Visible;
        set {
            _label.Visible = value;
            base.Visible = value;
        }
    }

    [SuppressMessage("ReSharper", "RedundantAssignment")]
    public override void Clean() {
        this._label.Clean();
        base.Clean();
    }

    public override void Draw(int x, int y, int sx, int sy, int sw, int sh) {
        if (!Visible || !Loaded) {
            return;
        }

        base.Draw(x, y, sx, sy, sw, sh);
        _label.Draw(x, y, sx, sy, sw, sh);
    }

    /// <summary>
    /// Loads only once. The label is loaded into the button's own parent, and Location is assigned
    /// to itself so that the location setter runs again after the label has been loaded.
    /// </summary>
    public override void LoadToParent(IParent Parent, IWindow Window) {
        if (Loaded) {
            return;
        }

        base.LoadToParent(Parent, Window);
        this._label.LoadToParent(Parent, Window);
        this.Location = Location;
    }
}
