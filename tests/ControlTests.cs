/*
 * Drives controls in real windows through Gui. Each test builds a window and adds controls, then
 * either draws one frame and counts coloured pixels, or runs the window's loop while xdotool
 * clicks and types from a script thread. Assertions inside a Gui.Run script are thrown again from
 * Run. Lists filled by event handlers are checked after Run returns, once the window has closed.
 */
using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects;
using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.GraphicsLibraryFramework;
using Xunit;

namespace GraphicsManager.Tests;

public class ControlTests
{
    /// <summary>
    /// Uses thresholds rather than one exact colour, so partly covered edge pixels of the red text
    /// still count when they are strongly red.
    /// </summary>
    private static bool Red((byte R, byte G, byte B) p) => p.R > 150 && p.G < 80 && p.B < 80;

    [Fact]
    public void ClicksGoToTheControlOrItsHitBoxAndARightClickOpensItsMenu()
    {
        using var window = Gui.NewWindow();
        // The hit box's location is relative to the rectangle: at (0,0) with size 10 it covers
        // window pixels 50 to 59, which is why the click at (55,55) reaches it.
        var box = new SubHitBox { Location = new(0, 0), Size = new(10, 10) };
        var rect = new Rectangle { Location = new(50, 50), Size = new(60, 40), ContextMenu = new BetterContextMenu() };
        rect.SubHitBoxes.Add(box);
        rect.ContextMenu.AddLine();
        var clicks = new List<string>();
        rect.Clicked += _ => { clicks.Add("rect"); return Task.CompletedTask; };
        box.Clicked += _ => { clicks.Add("box"); return Task.CompletedTask; };
        window.Controls.Add(rect);

        Gui.Run(window, () =>
        {
            // (90,80) lies in the rectangle (50..109 by 50..89) but outside the hit box, so it is
            // logged as rect. (55,55) is logged only as box, as the final list shows.
            Gui.Xdo("mousemove 90 80 click 1");
            Gui.Xdo("mousemove 55 55 click 1");
            // A right click adds nothing to the list; it opens the menu.
            Gui.Xdo("mousemove 90 80 click 3");
            Assert.True(rect.ContextMenu.Visible);
            // (150,130) is outside both the rectangle and the menu, and a left click there hides
            // the menu.
            Gui.Xdo("mousemove 150 130 click 1");
            Assert.False(rect.ContextMenu.Visible);
        });

        // Checked after Run, once the window has closed; the right click and the closing click
        // added no entry.
        Assert.Equal(["rect", "box"], clicks);
    }

    [Fact]
    public void RoundedButtonCentresItsTextMovesAndHidesItAndIsClicked()
    {
        using var window = Gui.NewWindow(300, 200);
        var button = new RoundedButton(Gui.Png(window), Gui.Family()) { Location = new(20, 20), Size = new(100, 40), Text = "Hi Hi", FontColor = new Color4(255, 0, 0, 255) };
        int clicks = 0;
        button.Clicked += _ => { clicks++; return Task.CompletedTask; };
        window.Controls.Add(button);
        window.DrawFrame();
        // Scans columns 20..119 of the button for the first and last holding red text. The centre
        // is (20+120)/2 = 70, so centred text gives left + right near 140, and 136..144 allows two
        // pixels of drift either way.
        int left = Enumerable.Range(20, 100).First(x => Gui.Count(window, x, 20, 1, 40, Red) > 0);
        int right = Enumerable.Range(20, 100).Last(x => Gui.Count(window, x, 20, 1, 40, Red) > 0);
        Assert.InRange(left + right, 136, 144);

        button.Location = new(150, 100);
        button.Size = new(120, 60);
        window.DrawFrame();
        // The old area must be empty, so the move leaves no text behind.
        Assert.Equal(0, Gui.Count(window, 20, 20, 100, 40, Red));
        // Moving to x 150 with width 120 moves the centre from 70 to 210, so centred text of
        // unchanged width starts exactly 140 pixels further right.
        Assert.Equal(left + 140, Enumerable.Range(150, 120).First(x => Gui.Count(window, x, 100, 1, 60, Red) > 0));
        button.Visible = false;
        window.DrawFrame();
        Assert.Equal(0, Gui.Count(window, 150, 100, 120, 60, Red));

        button.Visible = true;
        // (160,110) lies inside the moved button, which spans 150..269 by 100..159.
        Gui.Run(window, () => Gui.Xdo("mousemove 160 110 click 1"));
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void AnAnchoredButtonsTextFollowsItWhenTheWindowResizes()
    {
        using var window = Gui.NewWindow(400, 300);
        // Anchored right and bottom, the button keeps its gaps to those edges: 400 - 120 - 250 =
        // 30 and 300 - 40 - 200 = 60.
        var button = new RoundedButton(Gui.Png(window), Gui.Family()) { Location = new(250, 200), Size = new(120, 40), Text = "Go", FontColor = new Color4(255, 0, 0, 255), Anchor = ObjectAnchor.Right | ObjectAnchor.Bottom };
        window.Controls.Add(button);
        window.DrawFrame();

        // Growing the window by 100 each way moves the button from (250,200) to (350,300). The
        // drawn text must move with it, leaving nothing red at the old place.
        window.SetWindowSize(new(500, 400));
        window.DrawFrame();

        Assert.Equal(new Vector2i(350, 300), button.Location);
        Assert.True(Gui.Count(window, 350, 300, 120, 40, Red) > 5);
        Assert.Equal(0, Gui.Count(window, 250, 200, 100, 100, Red));
    }

    [Fact]
    public void TexturedTextBoxTakesTypingOnceClicked()
    {
        using var window = Gui.NewWindow(300, 200);
        var box = new TexturedTextBox(Gui.Png(window), Gui.Family(), Gui.Family()) { WatermarkText = "Type", Location = new(20, 20), Size = new(200, 40) };
        var keys = new List<Keys>();
        box.KeyPress += e => { keys.Add(e.Key); return Task.CompletedTask; };
        window.Controls.Add(box);

        Gui.Run(window, () =>
        {
            // Typed before any click, so the box has no focus and the text stays empty.
            Gui.Xdo("type a");
            Assert.Equal("", box.Text);
            Gui.Xdo("mousemove 60 40 click 1");
            Assert.Same(box, window.focused);
            // Typing abc and then one BackSpace leaves ab.
            Gui.Xdo("type abc");
            Gui.Xdo("key BackSpace");
            Assert.Equal("ab", box.Text);
            // After these keys the text is a. The keys list checked after Run shows that Delete
            // raised KeyPress while Home and Left did not.
            Gui.Xdo("key Delete Home Left");
            Assert.Equal("a", box.Text);
            // The clipboard is set through OnLoop, on the window's loop thread, before ctrl+v
            // pastes it to give axy.
            Gui.OnLoop(window, () => window.ClipboardString = "xy");
            Gui.Xdo("key ctrl+v");
            Assert.Equal("axy", box.Text);
            // Four presses on three characters empty the box even with one press to spare.
            Gui.Xdo("key BackSpace BackSpace BackSpace BackSpace");
            Assert.Equal("", box.Text);
            // Clicking away from the box takes focus from it, so the q typed afterwards is not
            // added, as checked after Run.
            Gui.Xdo("mousemove 250 150 click 1 type q");
        });

        Assert.Equal("", box.Text);
        Assert.Equal(4, keys.Count(k => k == Keys.Backspace));
        Assert.Contains(Keys.Delete, keys);
        Assert.DoesNotContain(Keys.Home, keys);
        Assert.DoesNotContain(Keys.Left, keys);
    }

    [Fact]
    public void TexturedTextBoxShowsTheWatermarkWhenEmptyAndTheTextOverItsTexture()
    {
        using var window = Gui.NewWindow(300, 200);
        var box = new TexturedTextBox(Gui.Png(window), Gui.Family(), Gui.Family()) { WatermarkText = "Type here", Location = new(20, 20), Size = new(200, 40), TextLocation = TextLocation.PxLeft };
        window.Controls.Add(box);
        // Grey matches the watermark's red channel range, and White matches typed text.
        bool Grey((byte R, byte G, byte B) p) => p.R is > 100 and <= 130;
        bool White((byte R, byte G, byte B) p) => p.R > 200;

        window.DrawFrame();
        int watermark = Gui.Count(window, 60, 20, 40, 40, Grey);
        // A Label with the same text supplies the text height. Centred in the 40-pixel box at y
        // 20, its top row is 20 + (40 - height)/2, and the first grey row must lie there or up to
        // five rows lower.
        int height = new Label(Gui.Family()) { Text = "Type here" }.Size.Y, top = 20 + (40 - height) / 2;
        Assert.InRange(Enumerable.Range(20, 40).First(y => Gui.Count(window, 20, y, 200, 1, Grey) > 0), top, top + 5);
        // A pixel near the box's right edge, away from any text, shows the texture colour; it is
        // checked again after the password change.
        Assert.Equal((74, 163, 223), Gui.Pixel(window, 210, 40));
        box.Text = "iii";
        window.DrawFrame();
        int text = Gui.Count(window, 20, 20, 200, 40, White);
        // With text set, the area at x 60..99 has no bright pixels, so the watermark is gone and
        // the short iii does not reach x 60.
        int behindText = Gui.Count(window, 60, 20, 40, 40, p => p.R > 100);
        // W is much wider than i, so masking the three characters with it more than doubles the
        // white pixels.
        box.PasswordChar = 'W';
        window.DrawFrame();

        Assert.True(watermark > 5);
        Assert.Equal(0, behindText);
        Assert.True(text > 5);
        Assert.True(Gui.Count(window, 20, 20, 200, 40, White) > 2 * text);
        Assert.Equal((74, 163, 223), Gui.Pixel(window, 210, 40));
    }

    [Fact]
    public void BetterContextMenuStacksItsItemsGrowsAndShowsAtTheMouseInsideTheWindow()
    {
        using var window = Gui.NewWindow(300, 200);
        var menu = new BetterContextMenu();
        var label = menu.AddLabel(FontInteraction.Load(Gui.Family()), "First item", new Color4(255, 255, 255, 255));
        menu.AddLine();
        var option = new Rectangle { Size = new(150, 30) };
        menu.AddOption(option);

        // Items stack downwards. The line item is one pixel tall, so the option sits at x 0 and y
        // = label height + 1.
        Assert.Equal(new Vector2i(0, label.Size.Y), option.Location - new Vector2i(0, 1));
        // Auto size takes the widest item (150) and the sum of the item heights.
        Assert.Equal(new Vector2i(150, label.Size.Y + 1 + 30), menu.Size);
        menu.Margins = new Vector4i(5, 5, 5, 5);
        // Margins of 5 on every side add 10 to both axes, giving 150 + 10 by label + 1 + 30 + 10.
        Assert.Equal(new Vector2i(160, label.Size.Y + 41), menu.Size);

        Gui.Run(window, () =>
        {
            Gui.Xdo("mousemove 40 30");
            // ShowContext runs through OnLoop on the window's loop thread and places the menu at
            // the pointer.
            Gui.OnLoop(window, () => { menu.ShowContext(window); return 0; });
            Assert.Equal(new Vector2i(40, 30), menu.Location);
            Assert.True(menu.Visible && window.Controls.Contains(menu));
            Gui.Xdo("mousemove 100 190");
            Gui.OnLoop(window, () => { menu.ShowContext(window); return 0; });
            // At (100,190) the menu would pass the 200-pixel window bottom, so it is raised to end
            // at the bottom. x stays 100 since 100 + 160 fits inside 300.
            Assert.Equal(new Vector2i(100, 200 - menu.Size.Y), menu.Location);
            Gui.OnLoop(window, () => { menu.HideContext(window); return 0; });
            Assert.False(menu.Visible);
        });
    }

    [Fact]
    public void BetterContextMenuItemsTakeItsSizeOnAnAxisItDoesNotAutoSize()
    {
        using var window = Gui.NewWindow(300, 200);
        // Width is fixed at 150 and not auto sized, so the added item is stretched to 150 less the
        // two margins of 5, giving the 140 checked below; its height of 26 is kept.
        var wide = new BetterContextMenu { AutoSizeWidth = false, Size = new(150, 0), Margins = new(0, 5, 0, 5) };
        var line = new Rectangle { Size = new(0, 26) };
        wide.AddOption(line);
        var menu = new BetterContextMenu { AutoSizeHeight = false, Size = new(150, 90) };
        var options = new[] { new Rectangle { Size = new(100, 30) }, new Rectangle { Size = new(100, 30) } };
        var clicked = new List<Rectangle>();
        foreach (var option in options)
        {
            menu.AddOption(option);
            option.Clicked += o => { clicked.Add(option); return Task.CompletedTask; };
        }

        Gui.Run(window, () =>
        {
            Gui.Xdo("mousemove 40 30");
            Gui.OnLoop(window, () => { menu.ShowContext(window); return 0; });
            // The menu is shown at (40,30), so this click lands 45 pixels below its top. That is
            // past the first 30-pixel option, so only the second option is clicked.
            Gui.Xdo("mousemove 60 75 click 1");
        });

        Assert.Equal(new Vector2i(140, 26), line.Size);
        Assert.Equal([options[1]], clicked);
    }

    [Fact]
    public void ContextMenuGrowsShowsAtTheMouseRaisesItemClicksAndHides()
    {
        using var window = Gui.NewWindow(300, 200);
        var menu = new ContextMenu(150) { LogFrames = false };
        var other = new ContextMenu(150) { LogFrames = false };
        var first = new Rectangle { Size = new(150, 20), BackgroundColor = new Color4(255, 0, 0, 255) };
        var second = new Rectangle { Size = new(150, 25), BackgroundColor = new Color4(0, 255, 0, 255) };
        menu.Items.Add(first);
        menu.Items.Add(second);
        var clicked = new List<IRenderObject>();
        menu.OnItemClick += o => { clicked.Add(o); return Task.CompletedTask; };

        // Items stack, so the menu is 150 wide and 20 + 25 = 45 tall before it is shown.
        Assert.Equal(new Vector2i(150, 45), menu.Size);
        Gui.Run(window, () =>
        {
            Gui.Xdo("mousemove 30 40");
            var shown = Gui.OnLoop(window, () =>
            {
                // Showing one menu after another leaves only the last visible and makes it the
                // window's ActiveMenu. All four values are read in the same loop call.
                other.ShowContext(window);
                menu.ShowContext(window);
                return (window.ActiveMenu, other.IsVisible, menu.IsVisible, menu.Location);
            });
            Assert.Equal((menu, false, true, new Vector2i(30, 40)), shown);
            // This click is 30 pixels below the menu's top, past the 20-pixel first item and
            // inside the second.
            Gui.Xdo("mousemove 60 70 click 1");
            Assert.Equal([second], clicked);
            // After the window takes focus, the menu hides on its own timer, so Until polls for up
            // to two seconds rather than checking once.
            Gui.OnLoop(window, () => { window.Focus(); return 0; });
            Assert.True(Gui.Until(() => Gui.OnLoop(window, () => !menu.IsVisible && window.ActiveMenu == null)));
            // Showing and hiding in one call leaves no menu visible and ActiveMenu cleared.
            Gui.OnLoop(window, () => { menu.ShowContext(window); menu.HideContext(window); return 0; });
            Assert.False(Gui.OnLoop(window, () => menu.IsVisible || window.ActiveMenu != null));
        });
        // The menus are disposed here, while the window is disposed by its using declaration.
        menu.Dispose();
        other.Dispose();
    }
}
