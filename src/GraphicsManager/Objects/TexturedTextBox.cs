/*
 * Draws a single-line text input as a textured rectangle with two overlaid labels: one holds the
 * typed text and the other shows grey watermark text while the input is empty. The Text setter,
 * the Location setter and the Visible setter keep exactly one of the two labels visible and place
 * both at the same computed position, so switching between them does not shift the text.
 * LoadToParent subscribes to window mouse, key and text-input events, and Clean removes them.
 * Input only changes Text while the private use flag is set, which happens through a left click
 * inside the box or through Focus.
 */
using System;
using System.Threading.Tasks;
using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Common.Input;
using Color = System.Drawing.Color;
using OpenTK.Graphics.OpenGL4;

namespace GraphicsManager.Objects;

public class TexturedTextBox : Rectangle
{
    /// <summary>
    /// Chooses which formula the Location and Text setters use to place the labels vertically; any
    /// unlisted value places them at Border + 5 from the top-left corner.
    /// </summary>
    public TextLocation TextLocation { get; set; }
    /// <summary>
    /// Added, together with a fixed 5 pixels, to the left edge of the box to get the label x
    /// position, e.g. Location.X 50 gives x 57.
    /// </summary>
    public int Border { get; set; } = 2;
    private Label _label;
    private Label _watermark;

    /// <summary>
    /// Sets the I-beam cursor on the box and both labels, and colours the watermark mid-grey.
    /// IgnoreHover lets mouse hover fall through the labels to the box.
    /// </summary>
    public TexturedTextBox(Texture texture, FontFamily LabelFam, FontFamily WaterFam) :
        base(texture)
    {
        base.HoverMouse = MouseCursor.IBeam;
        _label = new Label(LabelFam)
        {
            HoverMouse = MouseCursor.IBeam,
            IgnoreHover = true
        };
        TextureDisplay = TextureDisplay.HorizontalCenter;

        _watermark = new Label(WaterFam)
        {
            Color = new(128, 128, 128, 255),
            HoverMouse = MouseCursor.IBeam,
            IgnoreHover = true
        };
    }

    /// <summary>
    /// Forwards the cursor to both labels so the same cursor shows over the text as over the box.
    /// </summary>
    public override MouseCursor HoverMouse
    {
        get => base.HoverMouse;
        set
        {
            _watermark.HoverMouse = value;
            _label.HoverMouse = value;
            base.HoverMouse = value;
        }
    }

    /// <summary>
    /// Same setup as the FontFamily overload, but for callers that already hold FontInteraction
    /// instances.
    /// </summary>
    public TexturedTextBox(Texture texture, FontInteraction LabelFam, FontInteraction WaterFam) :
        base(texture)
    {
        base.HoverMouse = MouseCursor.IBeam;
        _label = new Label(LabelFam)
        {
            HoverMouse = MouseCursor.IBeam,
            IgnoreHover = true
        };
        TextureDisplay = TextureDisplay.HorizontalCenter;

        _watermark = new Label(WaterFam)
        {
            Color = new(128, 128, 128, 255),
            HoverMouse = MouseCursor.IBeam,
            IgnoreHover = true
        };
    }

    public FontInteraction Font => _label.Font;

    /// <summary>
    /// The setter records TrueHeight before assigning so it can tell whether the new text changed
    /// the label's measured height.
    /// </summary>
    public string Text
    {
        get => _label.Text;
        set
        {
            var th = _label.TrueHeight;
            _label.Text = value;
            if (!string.IsNullOrEmpty(value))
            {
                // o marks that the label was just made visible and placed, so the height-change
                // re-placement below is skipped for it.
                var o = false;
                if (!_label.Visible)
                {
                    o = true;
                    _label.Visible = true;
                    // Example for TrueCenterLeft: with Location.Y 100, box height 40, TrueHeight
                    // 20 and label height 26, y = 100 + (40 - 20) / 2 - (26 - 20) = 104.
                    _label.Location = TextLocation switch
                    {
                        TextLocation.TrueCenterLeft => new Vector2i(Location.X + Border + 5,
                            Location.Y + (Size.Y - _label.TrueHeight) / 2 - (_label.Size.Y - _label.TrueHeight)),
                        TextLocation.PostiveTureCenterLeft => new Vector2i(Location.X + Border + 5,
                            Location.Y + (Size.Y - _label.PostiveTrueHeight) / 2 - _label.Size.Y + _label.TrueHeight),

                        TextLocation.PxLeft => new Vector2i(Location.X + Border + 5,
                            Location.Y + (Size.Y - _label.Size.Y) / 2),
                        _ => new Vector2i(Location.X + Border + 5, Location.Y + Border + 5)
                    };

                    _watermark.Location = _label.Location;
                }

                if (_watermark.Visible)
                {
                    _watermark.Visible = false;
                }

                // Only TrueCenterLeft depends on TrueHeight changing between edits, so only that
                // mode is re-placed while the label stays visible.
                if (!o && TextLocation == TextLocation.TrueCenterLeft)
                {
                    if (th != _label.TrueHeight)
                    {
                        _label.Location = new Vector2i(Location.X + Border + 5,
                            Location.Y + (Size.Y - _label.TrueHeight) / 2 - (_label.Size.Y - _label.TrueHeight));
                        _watermark.Location = _label.Location;
                    }
                }
            }
            else
            {
                // An empty or null value hides the label and shows the watermark, placing it with
                // the watermark's own metrics and copying that position to the label.
                if (_label.Visible)
                {
                    _label.Visible = false;
                }

                if (!_watermark.Visible)
                {
                    _watermark.Visible = true;

                    _watermark.Location = TextLocation switch
                    {
                        TextLocation.TrueCenterLeft => new Vector2i(Location.X + Border + 5,
                            Location.Y + (Size.Y - _watermark.TrueHeight) / 2 -
                            (_watermark.Size.Y - _watermark.TrueHeight)),
                        TextLocation.PostiveTureCenterLeft => new Vector2i(Location.X + Border + 5,
                            Location.Y + (Size.Y - _watermark.PostiveTrueHeight) / 2 - _watermark.Size.Y + _watermark.TrueHeight),
                        TextLocation.PxLeft => new Vector2i(Location.X + Border + 5,
                            Location.Y + (Size.Y - _watermark.Size.Y) / 2),
                        _ => new Vector2i(Location.X + Border + 5, Location.Y + Border + 5)
                    };
                    _label.Location = _watermark.Location;
                }

            }
        }
    }

    public FontInteraction WatermarkFont => _watermark.Font;


    public string WatermarkText
    {
        get => _watermark.Text;
        set => _watermark.Text = value;
    }

    public char? PasswordChar
    {
        get => _label.PasswordChar;
        set => _label.PasswordChar = value;
    }

    /// <summary>
    /// Reassigning Location after a size change reruns the label placement, because every vertical
    /// formula depends on Size.Y. The equality check skips this work when the size is unchanged.
    /// </summary>
    public override Vector2i Size
    {
        get => base.Size;
        set
        {
            if (Size == value) return;

            base.Size = value;
            Location = Location;
        }
    }

    /// <summary>
    /// Routes through the Location setter so that labels move with the box. base.SetLocation alone
    /// would leave them behind.
    /// </summary>
    public override void SetLocation(int x, int y) => Location = new Vector2i(x, y);

    public override Vector2i Location
    {
        get => base.Location;
        set
        {
            base.SetLocation(value.X, value.Y);
            // When the watermark is showing, it is placed with its own font metrics and the label
            // copies that position. Otherwise the label's metrics decide, so the visible label is
            // always the one measured.
            if (_watermark.Visible && !string.IsNullOrEmpty(_watermark.Text))
            {
                
                _watermark.Location = TextLocation switch
                {
                    TextLocation.TrueCenterLeft => new Vector2i(value.X + Border + 5,
                        value.Y + (Size.Y - _watermark.TrueHeight) / 2 - (_watermark.Size.Y - _watermark.TrueHeight)),
                    TextLocation.PostiveTureCenterLeft => new Vector2i(value.X + Border + 5,
                        value.Y + (Size.Y - _watermark.PostiveTrueHeight) / 2 - _watermark.Size.Y + _watermark.TrueHeight),
                    TextLocation.PxLeft => new Vector2i(value.X + Border + 5,
                        value.Y + (Size.Y - _watermark.Size.Y) / 2),
                    _ => new Vector2i(value.X + Border + 5, value.Y + Border + 5)
                };

                _label.Location = _watermark.Location;
            }
            else
            {
                _label.Location = TextLocation switch
                {
                    TextLocation.TrueCenterLeft => new Vector2i(value.X + Border + 5,
                        value.Y + (Size.Y - _label.TrueHeight) / 2 - (_label.Size.Y - _label.TrueHeight)),
                    TextLocation.PostiveTureCenterLeft => new Vector2i(value.X + Border + 5,
                        value.Y + (Size.Y - _label.PostiveTrueHeight) / 2 - _label.Size.Y + _label.TrueHeight),
                    TextLocation.PxLeft => new Vector2i(value.X + Border + 5,
                        value.Y + (Size.Y - _label.Size.Y) / 2),
                    _ => new Vector2i(value.X + Border + 5, value.Y + Border + 5)
                };


                _watermark.Location = _label.Location;
            }
        }
    }

    public Color4 TextColor
    {
        get => _label.Color;
        set => _label.Color = value;
    }

    public Color4 WatermarkColor
    {
        get => _watermark.Color;
        set => _watermark.Color = value;
    }

    /// <summary>
    /// Showing the box reveals only the label or only the watermark, depending on whether Text is
    /// empty. Hiding it hides both.
    /// </summary>
    public override bool Visible
    {
        get => base.Visible;
        set
        {
            if (value == base.Visible) return;

            if (value)
            {
                if (!string.IsNullOrEmpty(_label.Text))
                {
                    _label.Visible = true;
                    _watermark.Visible = false;
                }
                else
                {
                    _label.Visible = false;
                    _watermark.Visible = true;
                }
            }
            else
            {
                _label.Visible = value;
                _watermark.Visible = value;
            }

            base.Visible = value;
        }
    }


    public override void Clean()
    {
        _label.Clean();
        _watermark.Clean();
        // Removes the same three handlers LoadToParent attached, so a cleaned box no longer reacts
        // to window input.
        Window.MouseDown -= Window_MouseDown;
        Window.KeyDown -= Window_KeyDown;
        Window.TextInput -= WindowOnTextInput;

        base.Clean();
    }
    /// <summary>
    /// x, y is the parent offset and sx, sy, sw, sh is the current clip rectangle. The box is
    /// clipped to its own bounds inside that rectangle, and the parent's scissor is restored at the
    /// end.
    /// </summary>
    public override void Draw(int x, int y, int sx, int sy, int sw, int sh)
    {
        if (!Visible || !Loaded) return;

        var xo = x;
        var yo = y;
        // wo and ho are the space left from the offset to the right and bottom edges of the clip.
        // Example: x 0, sx 0, sw 800 and Location.X 50 give wo 800, then 750, then clamped to
        // Size.X of 200.
        var wo = sx + sw - x;
        var ho = sy + sh - y;

        if (Location.X > wo) return;

        xo += Location.X;
        wo -= Location.X;
        if (Size.X < wo) wo = Size.X;

        if (Location.Y > ho) return;

        yo += Location.Y;
        ho -= Location.Y;
        if (Size.Y < ho) ho = Size.Y;

        if (wo == 0 || ho == 0) return;

        // OpenGL scissor coordinates start at the bottom-left, so the top-based y is flipped as
        // window height - yo - ho.
        GL.Scissor(xo, Window!.Size.Y - yo - ho, wo, ho);
        base.Draw(x, y, sx, sy, sw, sh);

        // The scissor is set again because base.Draw may change it before the label is drawn.
        GL.Scissor(xo, Window!.Size.Y - yo - ho, wo, ho);

        if (!string.IsNullOrEmpty(_label.Text))
            _label.Draw(x, y, sx, sy, sw, sh);
        else
            _watermark.Draw(x, y, sx, sy, sw, sh);
        GL.Scissor(sx, Window.CS.Y - sy - sh, sw, sh);
    }

    public override void LoadToParent(IParent parent, IWindow window)
    {
        // The Loaded guard keeps repeated calls from subscribing the window handlers more than
        // once.
        if (Loaded) return;

        window.MouseDown += Window_MouseDown;
        window.KeyDown += Window_KeyDown;
        window.TextInput += WindowOnTextInput;

        // The GL context is made current before the labels and base load, since they create GL
        // resources in it.
        if (!window.Context!.IsCurrent) window.Context.MakeCurrent();

        _label.LoadToParent(parent, window);
        _watermark.LoadToParent(parent, window);

        base.LoadToParent(parent, window);
    }

    private void WindowOnTextInput(TextInputEventArgs obj)
    {
        // Keystrokes from the whole window arrive here, so text is appended only while this box
        // holds input.
        if (!use) return;

        Text += obj.AsString;
    }

    public event Func<KeyboardKeyEventArgs, Task>? KeyPress;

    /// <summary>
    /// Clears the window's focused reference only if it still points at this box, so focus held by
    /// another control is left alone.
    /// </summary>
    public override void UnFocus()
    {
        use = false;
        if (Window is not null && Window.focused == this) Window.focused = null;
    }

    /// <summary>
    /// Unfocuses the previously focused control before taking focus, so only one control has input
    /// at a time.
    /// </summary>
    public override void Focus()
    {
        if (Window is null) return;

        if (Window.focused is not null) Window.focused.UnFocus();
        Window.focused = this;
        use = true;
    }

    /// <summary>
    /// True while this box accepts typed text. It is set by Focus and by a left click inside the
    /// box, and cleared by UnFocus and by any other mouse press.
    /// </summary>
    private bool use;

    private void Window_KeyDown(KeyboardKeyEventArgs obj)
    {
        if (!use) return;

        // Navigation and modifier keys are ignored without raising KeyPress.
        if (obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.CapsLock ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.Menu ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.LeftSuper ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.RightSuper ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.End ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.Home ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.PageDown ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.PageUp ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.Insert ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.Up ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.Down ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.Left ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.Right) return;

        // Backspace and Delete both remove the last character, since there is no caret position.
        // Execution continues afterwards, so KeyPress is still raised.
        if (obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.Backspace ||
            obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.Delete)
        {
            if (Text.Length <= 0) return;

            Text = Text.Remove(Text.Length - 1, 1);
        }

        // Ctrl+V appends the window clipboard text through the Text setter, which handles
        // switching between label and watermark.
        if (obj.Key == OpenTK.Windowing.GraphicsLibraryFramework.Keys.V && obj.Control && Window is not null)
            Text += Window.ClipboardString;

        if (KeyPress is not null) KeyPress(obj);
    }

    private void Window_MouseDown(MouseButtonEventArgs e)
    {
        // A left click inside the box takes focus. Any other button, or a click outside, only
        // clears use and leaves the window's focused reference unchanged.
        if (MouseInside && e.Button == OpenTK.Windowing.GraphicsLibraryFramework.MouseButton.Left)
        {
            use = true;
            Focus();
            return;
        }

        use = false;
    }
}
