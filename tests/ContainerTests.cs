/*
 * xUnit tests that build real windows, draw frames and read pixels or sizes back. They check how
 * UserControl, FlowLayout, TabControl and ProgressBar place, stretch, clip and scroll their
 * children, and in what order ControlList raises its events. Some tests drive the mouse from
 * outside through Gui.Xdo inside Gui.Run and read results on the window's loop through Gui.OnLoop.
 * Rect builds a 10-wide rectangle at a given y and height.
 */
using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects;
using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;
using Xunit;

namespace GraphicsManager.Tests;

public class ContainerTests
{
    private static readonly Color4 Red = new(255, 0, 0, 255), Green = new(0, 255, 0, 255), Blue = new(0, 0, 255, 255);

    private static Rectangle Rect(int y, int h, Color4 c = default) => new() { Location = new(0, y), Size = new(10, h), BackgroundColor = c };

    [Fact]
    public void AContainerDrawsItsChildrenOffsetAndClippedToItsBox()
    {
        using var window = Gui.NewWindow();
        window.BackgroundColor = new Color4(0, 0, 0, 255);
        var panel = new UserControl { Location = new(50, 40), Size = new(60, 50), BackgroundColor = Blue };
        var inner = new UserControl { Location = new(10, 30), Size = new(20, 15), BackgroundColor = Blue };
        panel.Controls.Add(Rect(0, 20, Red));
        panel.Controls.Add(new Rectangle { Location = new(50, 40), Size = new(30, 30), BackgroundColor = Green });
        panel.Controls.Add(inner);
        inner.Controls.Add(new Rectangle { Location = new(5, 5), Size = new(5, 5), BackgroundColor = Red });
        window.Controls.Add(panel);

        window.DrawFrame();

        Assert.True(inner.Controls[0].Loaded);
        Assert.Equal((255, 0, 0), Gui.Pixel(window, 51, 41));
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 70, 45));
        Assert.Equal((0, 255, 0), Gui.Pixel(window, 105, 85));
        Assert.Equal((0, 0, 0), Gui.Pixel(window, 115, 85));
        Assert.Equal((0, 0, 0), Gui.Pixel(window, 105, 95));
        Assert.Equal((255, 0, 0), Gui.Pixel(window, 67, 77));
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 64, 74));

        // With the panel at 0,0 the inner red square moves to 15,35, so it is redrawn at 17,37.
        panel.Location = new(0, 0);
        window.DrawFrame();
        Assert.Equal((255, 0, 0), Gui.Pixel(window, 17, 37));
    }

    [Fact]
    public void ResizingTheWindowLaysOutTheChildrenOfAnAnchoredContainer()
    {
        using var window = Gui.NewWindow(200, 150);
        var panel = new UserControl { Location = new(10, 10), Size = new(180, 130), Anchor = ObjectAnchor.All };
        var corner = new Rectangle { Location = new(150, 100), Size = new(20, 20), Anchor = ObjectAnchor.Right | ObjectAnchor.Bottom };
        var fill = new Rectangle { Location = new(10, 10), Size = new(100, 20), Anchor = ObjectAnchor.Left | ObjectAnchor.Top | ObjectAnchor.Right };
        panel.Controls.Add(corner);
        panel.Controls.Add(fill);
        window.Controls.Add(panel);
        window.DrawFrame();

        window.SetWindowSize(new Vector2i(300, 250));

        Assert.Equal(new Vector2i(280, 230), panel.Size);
        Assert.Equal(new Vector2i(250, 200), corner.Location);
        Assert.Equal(new Vector2i(200, 20), fill.Size);
    }

    [Fact]
    public void AWidthLockedContainerLaysOutItsChildrenWhenOnlyTheHeightChanges()
    {
        using var window = Gui.NewWindow(200, 150);
        using var fps = new FPSWindow(new GameWindowSettings(), new NativeWindowSettings { Size = new(200, 150) });
        foreach (var (w, resize) in new (IWindow, Action)[] { (window, () => window.SetWindowSize(new(200, 250))), (fps, () => fps.SetWindowSize(new(200, 250))) })
        {
            var panel = new UserControl { Location = new(50, 10), Size = new(100, 130), Anchor = ObjectAnchor.Top | ObjectAnchor.Bottom | ObjectAnchor.PreventWidthChange };
            var corner = new Rectangle { Location = new(10, 100), Size = new(20, 20), Anchor = ObjectAnchor.Left | ObjectAnchor.Bottom };
            panel.Controls.Add(corner);
            w.Controls.Add(panel);
            // Lays out once at the starting 200 by 150, so the resize is measured from there.
            GLFW.PollEvents();
            w.ParentResize();

            resize();

            // Only the height grows by 100: the panel becomes 100 by 230, and the corner, 10 from
            // the panel's bottom, moves to 230-10-20 = 200.
            Assert.Equal(new Vector2i(100, 230), panel.Size);
            Assert.Equal(new Vector2i(10, 200), corner.Location);
        }
    }

    [Fact]
    public void ControlListAddsInsertsMovesRemovesAndClearsWithItsEvents()
    {
        using var window = Gui.NewWindow();
        var list = new ControlList();
        var log = new List<string>();
        list.ControlAdded += (i, c) => { log.Add($"add {i} {list.Length}"); return Task.CompletedTask; };
        list.ControlAfterAdded += (i, c) => { log.Add($"after {i} {list.Length}"); return Task.CompletedTask; };
        list.ControlRemoved += () => { log.Add("removed"); return Task.CompletedTask; };
        Rectangle a = Rect(0, 1), b = Rect(0, 2), c = Rect(0, 3);

        list.Add(a);
        list.Add(b);
        list.Insert(1, c);
        Assert.Equal(1, list.IndexOf(c));
        // Moving a control logs nothing; order c, b, a follows from the earlier Insert at 1.
        list.MoveControlToEnd(a);
        Assert.Equal([c, b, a], new[] { list[0], list[1], list[2u] });
        Assert.Equal([b], list.Where(x => x.Size.Y == 2));
        list.Remove(b, false);
        Assert.False(list.Contains(b));
        list.Clear();

        Assert.Equal(0, list.Length);
        // Remove logs "removed" once, and Clear logs it once more even though two controls were
        // left.
        Assert.Equal(["add 0 0", "after 0 1", "add 1 1", "after 1 2", "add 1 2", "after 1 3", "removed", "removed"], log);
    }

    [Fact]
    public void FlowLayoutStacksInsertsAndClosesGapsAndFollowsSizeChanges()
    {
        using var window = Gui.NewWindow();
        var flow = new FlowLayout { Size = new(100, 100), SpaceBetweenObjects = 5 };
        Rectangle a = Rect(0, 20), b = Rect(0, 30), c = Rect(0, 10), d = Rect(0, 15);
        var label = new Label(Gui.Family()) { Text = "x" };
        flow.Controls.Add(a);
        flow.Controls.Add(b);
        flow.Controls.Add(label);
        window.Controls.Add(flow);
        window.DrawFrame();

        Assert.Equal([0, 25, 60], new[] { a.Location.Y, b.Location.Y, label.Location.Y });
        Assert.Equal(100, b.Size.X);
        Assert.NotEqual(100, label.Size.X);
        // Inserting c of height 10 at index 1 gives 0, 25, 25+10+5 = 40 and 40+30+5 = 75.
        flow.Controls.Insert(1, c);
        Assert.Equal([0, 25, 40, 75], new[] { a.Location.Y, c.Location.Y, b.Location.Y, label.Location.Y });
        // Growing b to 40 moves the label to 40+40+5 = 85; ScrollSum is the bottom of the content.
        b.Size = new(100, 40);
        Assert.Equal((85, (uint)(85 + label.Size.Y)), (label.Location.Y, flow.ScrollSum));
        // Removing a closes the gap: c 0, b 15, label 15+40+5 = 60.
        flow.Controls.Remove(a);
        Assert.Equal([0, 15, 60], new[] { c.Location.Y, b.Location.Y, label.Location.Y });
        Assert.Equal((0u, (uint)(60 + label.Size.Y)), (flow.ScrollValue, flow.ScrollSum));
        flow.Controls.Add(d);
        flow.Controls.Remove(d);
        Assert.Equal(3, flow.Controls.Length);
        var panel = new UserControl { Size = new(50, 40) };
        var foot = new Rectangle { Location = new(0, 30), Size = new(10, 10), Anchor = ObjectAnchor.Left | ObjectAnchor.Bottom };
        panel.Controls.Add(foot);
        flow.Controls.Add(panel);
        // The foot stays at 30, so the panel kept its height of 40 when added to the flow.
        Assert.Equal(30, foot.Location.Y);
    }

    [Fact]
    public void TheMouseWheelScrollsAFlowLayoutWithinItsContent()
    {
        using var window = Gui.NewWindow();
        var flow = new FlowLayout { Size = new(100, 100), HScrollPixels = 30, SpaceBetweenObjects = 5 };
        var items = Enumerable.Range(0, 5).Select(_ => Rect(0, 40)).ToArray();
        foreach (var r in items)
            flow.Controls.Add(r);
        var updates = new List<uint>();
        flow.FlowUpdate += (_, _, value) => { updates.Add(value); return Task.CompletedTask; };
        window.Controls.Add(flow);

        Gui.Run(window, () =>
        {
            // X button 5 is one wheel step down and button 4 one step up.
            Gui.Xdo("mousemove 50 50 click 5");
            Assert.True(Gui.Until(() => flow.ScrollValue == 30));
            Assert.Equal(-30, items[0].Location.Y);
            Gui.Xdo("click --repeat 3 --delay 300 5");
            // Three more steps give 120, the last item then at 60 with its bottom at the flow's
            // edge. Four steps up reach 0.
            Assert.True(Gui.Until(() => flow.ScrollValue == 120));
            Gui.Xdo("click --repeat 4 --delay 300 4");
            Assert.True(Gui.Until(() => flow.ScrollValue == 0));
            Gui.OnLoop(window, () => { flow.ScrollToBottom(); return 0; });
            // ScrollToBottom puts the last item at 60, so its bottom meets the flow's 100-pixel
            // edge.
            Assert.Equal(160, items[4].Location.Y + 100);
            Gui.OnLoop(window, () => { flow.ScrollToTop(); return 0; });
            Assert.Equal(0, items[0].Location.Y);
        });

        // The FlowUpdate handler's third argument is the scroll value, so 120 must have been
        // reported.
        Assert.Contains(120u, updates);
    }

    [Fact]
    public void TabControlShowsOnePageAndSwitchesOnATabClick()
    {
        using var window = Gui.NewWindow(300, 200);
        window.BackgroundColor = new Color4(0, 0, 0, 255);
        var tabs = new TabControl(null, FontInteraction.Load(Gui.Family())) { Visible = true, Location = new(0, 0), Size = new(300, 200) };
        var first = new UserControl { BackgroundColor = Red };
        var second = new FlowLayout { BackgroundColor = Green };
        tabs.AddPage("One", first);
        tabs.AddPage("Two", second);
        window.Controls.Add(tabs);

        Gui.Run(window, () =>
        {
            // Page one fills the body, so 150,150 is red, and 12,12 shows the selected tab's
            // color.
            Assert.Equal((255, 0, 0), Gui.OnLoop(window, () => Gui.Pixel(window, 150, 150)));
            Assert.Equal((0, 139, 139), Gui.OnLoop(window, () => Gui.Pixel(window, 12, 12)));
            Assert.False(second.Visible);
            // SubHitBoxes holds one box per tab; an unselected tab is drawn in 40,40,40.
            var tab = tabs.SubHitBoxes[1];
            Assert.Equal((40, 40, 40), Gui.OnLoop(window, () => Gui.Pixel(window, tab.Location.X + 2, tab.Location.Y + 2)));
            Gui.Xdo($"mousemove {tab.Location.X + 3} {tab.Location.Y + 3} click 1");
            Assert.Equal(1u, tabs.PageIndex);
            // After clicking tab two, the green page is drawn and the two tabs swap colors.
            Assert.Equal((0, 255, 0), Gui.OnLoop(window, () => { window.DrawFrame(); return Gui.Pixel(window, 150, 150); }));
            Assert.Equal((40, 40, 40), Gui.OnLoop(window, () => Gui.Pixel(window, 12, 12)));
            Assert.Equal((0, 139, 139), Gui.OnLoop(window, () => Gui.Pixel(window, tab.Location.X + 2, tab.Location.Y + 2)));
            Gui.OnLoop(window, () => { tabs.AddPage("Three", new UserControl()); window.DrawFrame(); return 0; });
            var third = tabs.SubHitBoxes[2];
            Assert.Equal((40, 40, 40), Gui.OnLoop(window, () => Gui.Pixel(window, third.Location.X + 2, third.Location.Y + 2)));
            // Hiding the TabControl also hides every page.
            Gui.OnLoop(window, () => tabs.Visible = false);
            Assert.False(first.Visible || second.Visible);
        });
    }

    [Fact]
    public void ATabControlDrawsAScrolledPageInsideItsOwnBox()
    {
        using var window = Gui.NewWindow(300, 200);
        window.BackgroundColor = new Color4(0, 0, 0, 255);
        var tabs = new TabControl(null, FontInteraction.Load(Gui.Family())) { Location = new(20, 30), Size = new(260, 160) };
        var page = new FlowLayout { BackgroundColor = Green, HScrollPixels = 30 };
        for (int i = 0; i < 4; i++)
            page.Controls.Add(Rect(0, 100, Blue));
        tabs.AddPage("One", page);
        window.Controls.Add(tabs);

        Gui.Run(window, () =>
        {
            // Page location is relative to the TabControl, so 30 is added to get the page's top in
            // window y.
            int top = 30 + page.Location.Y;
            Gui.Xdo($"mousemove 150 {top + 20} click 5");
            Assert.True(Gui.Until(() => page.ScrollValue == 30));
            // After one 30-pixel step, the first blue item starts 30 above the page. The strip
            // above the page must show none of it, so scrolled content is clipped to the page's
            // box.
            Assert.Equal(0, Gui.OnLoop(window, () => { window.DrawFrame(); return Gui.Count(window, 20, top - 30, 260, 30, p => p.B > 200 && p.R < 50); }));
        });
    }

    [Fact]
    public void ProgressBarFillsItsShareOfTheWidthInsideTheGap()
    {
        using var window = Gui.NewWindow();
        window.BackgroundColor = new Color4(0, 0, 0, 255);
        var bar = new ProgressBar { Location = new(10, 10), Size = new(110, 30), ProgressColor = Red, BackgroundColor = Blue };
        var later = new ProgressBar { Location = new(10, 50), Size = new(110, 30), UpdateOnDraw = true, MaxProgressValue = 10 };
        window.Controls.Add(bar);
        window.Controls.Add(later);

        bar.ProgressValue = 25;
        later.ProgressValue = 5;
        // With UpdateOnDraw, setting the value does not resize the fill until the next draw; then
        // 5 of 10 gives 50.
        Assert.Equal(0, later.Controls[0].Size.X);
        window.DrawFrame();

        Assert.Equal(new Vector2i(25, 20), bar.Controls[0].Size);
        Assert.Equal((255, 0, 0), Gui.Pixel(window, 16, 16));
        Assert.Equal((255, 0, 0), Gui.Pixel(window, 39, 34));
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 41, 20));
        Assert.Equal(50, later.Controls[0].Size.X);
        // A value above the maximum is stored as the maximum, 100, filling all 100 pixels.
        bar.ProgressValue = 500;
        Assert.Equal(100ul, bar.ProgressValue);
        Assert.Equal(100, bar.Controls[0].Size.X);
        // Lowering the maximum to 50 lowers the value to 50 as well, so the fill stays full at
        // 100.
        bar.MaxProgressValue = 50;
        Assert.Equal((50ul, 100), (bar.ProgressValue, bar.Controls[0].Size.X));
        bar.Location = new(10, 100);
        // Moving the bar leaves the fill at its 5,5 offset inside it.
        Assert.Equal(new Vector2i(5, 5), bar.Controls[0].Location);
    }

    [Fact]
    public void TexturedProgressBarsUseTheirTextures()
    {
        using var window = Gui.NewWindow();
        var bar = new ProgressBar(Gui.Png(window, "updown.png"), Gui.Png(window)) { Location = new(10, 10), Size = new(110, 30), ProgressValue = 50 };
        window.Controls.Add(bar);

        window.DrawFrame();

        // At 50 percent the fill covers x 15 to 65, so 35,25 shows one texture and 100,25 the
        // other.
        Assert.Equal((74, 163, 223), Gui.Pixel(window, 35, 25));
        Assert.Equal((0, 0, 255), Gui.Pixel(window, 100, 25));
    }

    [Fact]
    public void GenericProgressBarFillsInsideTheDrawingGap()
    {
        using var window = Gui.NewWindow();
        var bar = new ProgressBar<double> { Location = new(10, 10), DrawingGap = new(5, 5, 5, 5), Size = new(110, 30), ProgressColor = Red, MaxProgressValue = 2 };
        window.Controls.Add(bar);
        bar.pv = 1;
        bar.UpdateProgress();
        window.DrawFrame();

        // 1 of 2 fills half of the 100-pixel width inside the 5-pixel gap.
        Assert.Equal(new Vector2i(50, 20), bar.Controls[0].Size);
        Assert.Equal((255, 0, 0), Gui.Pixel(window, 16, 16));
        // Value 1 maps to the gap plus half the width: 5 + 50 = 55.
        Assert.Equal(55, bar.GetParentLocation(1));
        Assert.Equal(110, bar.GetParentLocation(2, IgnoreEnd: true));
        // 4 against a maximum of 2 maps to 200, past the fill width, until DisallowAboveMax caps
        // it at 100.
        Assert.Equal(200, bar.GetInternalocation(4));
        bar.DisallowAboveMax = true;
        Assert.Equal(100, bar.GetInternalocation(4));
        bar.Location = new(10, 100);
        Assert.Equal(new Vector2i(5, 5), bar.Controls[0].Location);
    }
}
