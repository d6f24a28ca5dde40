/*
 * Builds a pop-up menu that stacks options vertically inside an inner FlowLayout inset by Margins.
 * Options go in through AddOption and the AddLine and AddLabel helpers built on it, which grow the
 * menu to fit when auto-sizing is on. ShowContext attaches the menu to a window on its first use
 * and places it at the mouse, keeping it inside the bottom edge. HideContext only hides it, so the
 * same instance is reused by later shows.
 */
using GraphicsManager.Interfaces;
using GraphicsManager.Objects.Core;

using OpenTK.Mathematics;

namespace GraphicsManager.Objects;

public class BetterContextMenu : UserControl {
    /// <summary>
    /// Inset order as the code reads it: W is the left inset and X the top inset at which the flow
    /// is placed. Y is added to W for the extra width, and Z is added to X for the extra height.
    /// </summary>
    private Vector4i mg;
    
    public Vector4i Margins {
        get => mg;
        set {
            mg = value;
            // Drawing is blocked while the flow and menu sizes change, so that the single TryDraw
            // at the end repaints the finished result.
            BlockDraw = true;
            fl.Location = new Vector2i(mg.W, mg.X);
            if (AutoSizeWidth || AutoSizeHeight) {
                int w = 0, h = 0;
                if (AutoSizeWidth && AutoSizeHeight) {
                    for (int i = 0; i < Controls.Length; i++) {
                        var ctrl = Controls[i];
                        h += ctrl.Size.Y;
                        w += ctrl.Size.X + fl.SpaceBetweenObjects;
                    }
                    w -= fl.SpaceBetweenObjects;
                    fl.Size = new Vector2i(w, h);
                    Size = new Vector2i(mg.Y + mg.W + w, mg.X + mg.Z + h);
                } else if (AutoSizeWidth) {
                    for (int i = 0; i < Controls.Length; i++) {
                        var ctrl = Controls[i];
                        w += ctrl.Size.X + fl.SpaceBetweenObjects;
                    }
                    w -= fl.SpaceBetweenObjects;
                    fl.Size = new Vector2i(w, fl.Size.Y);
                    Size = new Vector2i(mg.Y + mg.W + w, Size.Y);
                } else {
                    for (int i = 0; i < Controls.Length; i++) {
                        var ctrl = Controls[i];
                        h += ctrl.Size.Y;
                    }

                    fl.Size = new Vector2i(fl.Size.X, h);
                    Size = new Vector2i(Size.X, mg.X + mg.Z + h);
                }
            }
            BlockDraw = false;
            TryDraw(0);
        }
    }

    public int SpaceBetweenObjects {
        get => fl.SpaceBetweenObjects;
        set => fl.SpaceBetweenObjects = value;
    }

    /// <summary>
    /// Attaching happens only while the menu is hidden and has no parent, so repeated calls do not
    /// add it to the window twice.
    /// </summary>
    public void ShowContext(IWindow ParentWindow) {
        if (!Visible && Parent == null) {
            ParentWindow.Controls.Add(this);
            LoadToParent(ParentWindow, ParentWindow);
        }

        // A menu that would run past the window's bottom edge is lifted to sit flush with it. For
        // example, window height 600, menu height 200 and mouse Y 500 give 700 > 600, so Y becomes
        // 400. Horizontal overflow is not adjusted.
        if (Size.Y + (int)ParentWindow.MousePosition.Y > ParentWindow.Size.Y) {
            Location = new Vector2i((int)ParentWindow.MousePosition.X, ParentWindow.Size.Y - Size.Y);
        } else {
            Location = new Vector2i((int)ParentWindow.MousePosition.X, (int)ParentWindow.MousePosition.Y);
        }

        this.Visible = true;
        TryDraw(0);
    }

    /// <summary>
    /// Leaves the menu in the window's controls, so ShowContext skips reattaching next time. A menu
    /// that is already hidden returns at once without redrawing.
    /// </summary>
    public void HideContext(IWindow Parent) {
        if (!this.Visible) {
            return;
        }

        this.Visible = false;
        this.TryDraw(0);
    }

    /// <summary>
    /// Holds the options added through AddOption and is added to the menu's controls by both
    /// constructors. Its transparent background lets the menu's own background show through.
    /// </summary>
    private readonly FlowLayout fl = new FlowLayout { BackgroundColor = Color4.Transparent };
    public bool AutoSizeWidth { get; set; } = true;
    public bool AutoSizeHeight { get; set; } = true;

    public BetterContextMenu() {
        Controls.Add(fl);
        Visible = false;
    }

    public BetterContextMenu(Texture t) : base(t) {
        Controls.Add(fl);
        Visible = false;
    }

    public void AddLine() {
        AddLine(new Color4(255, 255, 255, 255));
    }

    public void AddLine(Color4 color, int Height = 1) {
        // The rectangle starts at the flow's current width. FlowLayout also stretches non-label
        // children to its own width when they are added.
        var r = new Rectangle { BackgroundColor = color, Size = new Vector2i(fl.Size.X, Height) };
        AddOption(r);
    }

    public void AddLabel(ILabel label) {
        AddOption(label);
    }

    public Label AddLabel(FontInteraction fi, string text, Color4 color) {
        var o = new Label(fi) { Text = text, Color = color };
        AddLabel(o);
        return o;
    }

    /// <summary>
    /// With AutoSizeWidth, the menu widens only when the option is wider than the flow. For
    /// example, left and right insets of 4 and an option 120 wide in a 100-wide flow make the menu
    /// 128 wide. With AutoSizeHeight, each option adds its height plus SpaceBetweenObjects to both
    /// the menu and the flow. Without auto-sizing, the flow takes the space inside the margins.
    /// </summary>
    public void AddOption(IRenderObject obj) {
        int w = AutoSizeWidth ? fl.Size.X : Size.X - mg.Y - mg.W;
        int h = AutoSizeHeight ? fl.Size.Y : Size.Y - mg.X - mg.Z;
        if (AutoSizeWidth && obj.Size.X > fl.Size.X) {
            Size = new Vector2i(obj.Size.X + mg.Y + mg.W, Size.Y);
            w = obj.Size.X;
        }

        if (AutoSizeHeight) {
            Size = new Vector2i(Size.X, Size.Y + SpaceBetweenObjects + obj.Size.Y);
            h += obj.Size.Y + SpaceBetweenObjects;
        }

        // The flow is resized before the option is added, so the flow's ControlAdded handler
        // stretches the option to the updated width.
        fl.Size = new Vector2i(w, h);

        fl.Controls.Add(obj);
    }
}
