/*
 * Builds a tabbed container. Each AddPage call adds a rounded title button to a row along the top
 * and places a page beneath it. Buttons live in a separate ControlList and pages in Controls, so
 * the button with Tag n pairs with page n. Clicking a button, directly or through its sub hit box,
 * sets PageIndex, which recolours the buttons and shows only the matching page. Drawing, resizing
 * and cleanup handle the buttons explicitly, and only the current page is drawn and resized.
 */
using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;
using System.Threading.Tasks;

namespace GraphicsManager.Objects
{
    public class TabControl : ParentBase
    {
        private Texture t;
        private uint pgi;
        private ControlList Buttons = new ControlList();

        public Color4 TextColor { get; set; } = new Color4(255, 255, 255, 255);
        public Color4 BorderColor { get; set; } = new Color4(40, 40, 40, 255);
        public Color4 SelectedColor { get; set; } = Color4.DarkCyan;
        public Color4 InsideColor { get; set; } = new Color4(0, 0, 0, 255);

        public int TextBorder { get; set; } = 5;

        public int TabSpace { get; set; } = 5;

        public int Border { get; set; } = 10;

        public TabControl(Texture tex, FontFamily fam) : base(null)
        {
            t = tex;
            TitleFont = FontInteraction.Load(fam);
        }

        public TabControl(Texture tex, FontInteraction fam) : base(null)
        {
            t = tex;
            TitleFont = fam;
        }

        public void AddPage(string Title, UserControl page)
        {
            // The new tab's index equals the number of existing buttons and is stored as the
            // button's Tag for BtnOnClicked.
            uint tab = (uint)Buttons.Length;
            int bx = 0;
            int bw = 0;
            if (tab != 0)
            {
                bx = Buttons[tab - 1].Location.X;
                bw = Buttons[tab - 1].Size.X;
            }
            // X follows the previous button. With a previous X of 10, a width of 60, tab 1,
            // TabSpace 5 and Border 10, X is 10 + 60 + 5 + 10 = 85.
            var btn = new RoundedButton(t, TitleFont) { Location = new Vector2i(bx + bw + (TabSpace * (int)tab) + Border, Border), Text = Title, Tag = tab, FontColor = TextColor, BackgroundColor = BorderColor };
            Buttons.Add(btn);
            if (tab == PageIndex)
            {
                btn.BackgroundColor = SelectedColor;
            }
            btn.Clicked += BtnOnClicked;
            // Sized after Text is set, so the label's measured size is known. Each side gets
            // TextBorder + 4 pixels, so the defaults add 18 to each dimension.
            btn.Size = new Vector2i(btn._label.Size.X + ((TextBorder + 4) * 2), btn._label.Size.Y + ((TextBorder + 4) * 2));
            AddTabHitBox(btn);
            // Buttons added after loading are loaded here; earlier ones are loaded by
            // LoadToParent.
            if (Loaded)
                btn.LoadToParent(this, Window);
            page.Anchor = ObjectAnchor.All;
            // The page starts TabSpace below this button and fills the area left inside Border.
            // For a 400x300 control with the button at Y 10 and 30 high, the page sits at (10, 45)
            // and is 380x245.
            page.Location = new Vector2i(Border, btn.Location.Y + btn.Size.Y + TabSpace);
            page.Size = new Vector2i((Size.X - Border - Border), Size.Y - page.Location.Y - Border);
            if (PageIndex != tab)
                page.Visible = false;
            Controls.Add(page);
        }

        /// <summary>
        /// Same layout as the UserControl overload, except the button is also anchored left and
        /// top.
        /// </summary>
        public void AddPage(string Title, FlowLayout page) 
        {
            uint tab = (uint)Buttons.Length;
            int bx = 0;
            int bw = 0;
            if (tab != 0)
            {
                bx = Buttons[tab - 1].Location.X;
                bw = Buttons[tab - 1].Size.X;
            }
            var btn = new RoundedButton(t, TitleFont) { Location = new Vector2i(bx + bw + (TabSpace * (int)tab) + Border, Border), Text = Title, Tag = tab, FontColor = TextColor, BackgroundColor = BorderColor, Anchor = ObjectAnchor.Left | ObjectAnchor.Top };
            Buttons.Add(btn);
            if (tab == PageIndex)
            {
                btn.BackgroundColor = SelectedColor;
            }
            btn.Clicked += BtnOnClicked;
            btn.Size = new Vector2i(btn._label.Size.X + ((TextBorder + 4) * 2), btn._label.Size.Y + ((TextBorder + 4) * 2));
            AddTabHitBox(btn);
            if (Loaded)
                btn.LoadToParent(this, Window);
            page.Anchor = ObjectAnchor.All;
            page.Location = new Vector2i(Border, btn.Location.Y + btn.Size.Y + TabSpace);
            page.Size = new Vector2i((Size.X - Border - Border), Size.Y - page.Location.Y - Border);
            if (PageIndex != tab)
                page.Visible = false;
            Controls.Add(page);
        }


        private void AddTabHitBox(RoundedButton btn)
        {
            var box = new SubHitBox { Location = btn.Location, Size = btn.Size };
            // The hit box forwards clicks to the button, and the click ends in BtnOnClicked
            // switching the page.
            box.Clicked += _ =>
            {
                btn.TrigerClick();
                return Task.CompletedTask;
            };
            SubHitBoxes.Add(box);
        }

        private Task BtnOnClicked(IRenderObject arg)
        {
            // Tag holds the boxed uint set in AddPage, so the unboxing cast matches.
            PageIndex = (uint)arg.Tag;
            return Task.CompletedTask;
        }

        public FontInteraction TitleFont { get; set; }

        public override bool Visible
        {
            get => base.Visible;
            set
            {
                // BlockDraw stays true while buttons and pages change and is cleared only after
                // the parent is asked to redraw.
                BlockDraw = true;
                base.Visible = value;
                for (int i = 0; i < Buttons.Length; i++)
                {
                    Buttons[i].Visible = value;
                }
                if (value)
                {
                    // Self-assignment reruns the PageIndex setter, which reapplies the button
                    // colours and shows only the selected page.
                    PageIndex = PageIndex;
                }
                else
                {
                    for (int i = 0; i < Controls.Length; i++)
                    {
                        Controls[i].Visible = value;
                    }
                }
                if (Parent != null)
                {
                    Parent.TryDraw();
                }
                BlockDraw = false;
            }
        }

        public uint PageIndex
        {
            get => pgi;
            set
            {
                pgi = value;
                BlockDraw = true;
                // An out-of-range index, or a hidden control, still stores the value but changes
                // no colours or visibility.
                if (Visible && value < Buttons.Length)
                {
                    for (int i = 0; i < Buttons.Length; i++)
                    {
                        ((RoundedButton)Buttons[i]).BackgroundColor = BorderColor;
                    }
                    ((RoundedButton)Buttons[value]).BackgroundColor = SelectedColor;
                    for (int i = 0; i < Controls.Length; i++)
                    {
                        Controls[i].Visible = false;
                    }
                    // Relies on AddPage having put page n at position n in Controls.
                    Controls[value].Visible = true;
                }
                if (Parent != null)
                {
                    Parent.TryDraw();
                }
                BlockDraw = false;
            }
        }

        public override void ParentResize()
        {
            // Returns before BlockDraw is set, so nothing needs resetting when there is no loaded
            // current page.
            if (Controls.Length <= PageIndex)
                return;
            if (!Controls[PageIndex].Loaded)
                return;
            BlockDraw = true;
            bool t = (Controls[PageIndex].Anchor & ObjectAnchor.Top) == ObjectAnchor.Top;
            bool l = (Controls[PageIndex].Anchor & ObjectAnchor.Left) == ObjectAnchor.Left;
            bool r = (Controls[PageIndex].Anchor & ObjectAnchor.Right) == ObjectAnchor.Right;
            bool b = (Controls[PageIndex].Anchor & ObjectAnchor.Bottom) == ObjectAnchor.Bottom;
            // An element anchored to neither edge of an axis is pinned Top or Left, and that
            // anchor change is permanent.
            if (!t && !b)
            {
                Controls[PageIndex].Anchor |= ObjectAnchor.Top;
                t = true;
            }
            if (!l && !r)
            {
                Controls[PageIndex].Anchor |= ObjectAnchor.Left;
                l = true;
            }
            // Left or Top keeps the position; otherwise the element is placed Distance from the
            // far edge. With anchors All, location (10, 45), Distance (10, 10) and a 500x400
            // control, the page becomes 480x345.
            int nx = l ? Controls[PageIndex].Location.X : Size.X - Controls[PageIndex].Distance.X - Controls[PageIndex].Size.X;
            int ny = t ? Controls[PageIndex].Location.Y : Size.Y - Controls[PageIndex].Distance.Y - Controls[PageIndex].Size.Y;
            int nh = b ? (Size.Y - Controls[PageIndex].Distance.Y) - ny : Controls[PageIndex].Size.Y;
            int nw = r ? (Size.X - Controls[PageIndex].Distance.X) - nx : Controls[PageIndex].Size.X;
            Controls[PageIndex].Size = new Vector2i(nw, nh);
            Controls[PageIndex].Location = new Vector2i(nx, ny);
            IParent par = Controls[PageIndex] as IParent;
            if (par != null)
            {
                par.ParentResize();
            }
            for (int i = 0; i < Buttons.Length; i++)
            {
                // Buttons not yet loaded are skipped.
                if (!Buttons[i].Loaded)
                    continue;
                t = (Buttons[i].Anchor & ObjectAnchor.Top) == ObjectAnchor.Top;
                l = (Buttons[i].Anchor & ObjectAnchor.Left) == ObjectAnchor.Left;
                r = (Buttons[i].Anchor & ObjectAnchor.Right) == ObjectAnchor.Right;
                b = (Buttons[i].Anchor & ObjectAnchor.Bottom) == ObjectAnchor.Bottom;
                if (!t && !b)
                {
                    Buttons[i].Anchor |= ObjectAnchor.Top;
                    t = true;
                }
                if (!l && !r)
                {
                    Buttons[i].Anchor |= ObjectAnchor.Left;
                    l = true;
                }
                nx = l ? Buttons[i].Location.X : Size.X - Buttons[i].Distance.X - Buttons[i].Size.X;
                ny = t ? Buttons[i].Location.Y : Size.Y - Buttons[i].Distance.Y - Buttons[i].Size.Y;
                nh = b ? (Size.Y - Buttons[i].Distance.Y) - ny : Buttons[i].Size.Y;
                nw = r ? (Size.X - Buttons[i].Distance.X) - nx : Buttons[i].Size.X;
                Buttons[i].Size = new Vector2i(nw, nh);
                Buttons[i].Location = new Vector2i(nx, ny);
                IParent parb = Buttons[i] as IParent;
                if (parb != null)
                {
                    parb.ParentResize();
                }
            }
            Parent.TryDraw();
            BlockDraw = false;
        }

        public override void LoadToParent(IParent Parent, IWindow Window)
        {
            if (Loaded)
                return;
            BlockDraw = true;
            // The window's context is made current, if it is not already, before base and button
            // loading run.
            if(!Window.Context.IsCurrent)
                Window.Context.MakeCurrent();
            base.LoadToParent(Parent, Window);
            for (int i = 0; i < Buttons.Length; i++)
            {
                // Buttons get this control as their parent even though they are not in Controls.
                Buttons[i].LoadToParent(this, Window);
            }
            BlockDraw = false;
        }

        public override void Draw(int x, int y, int sx, int sy, int sw, int sh)
        {
            if (Loaded && Visible)
            {
                base.Draw(x, y, sx, sy, sw, sh);
                if (Controls.Length <= PageIndex)
                    return;
                if (!Controls[PageIndex].Loaded)
                    return;
                // Only the selected page is drawn, before the buttons, and both use the same Last*
                // values.
                Controls[PageIndex].Draw(LastX, LastY, LastSX, LastSY, LastSW, LastSH);
                for (int i = 0; i < Buttons.Length; i++)
                {
                    Buttons[i].Draw(LastX, LastY, LastSX, LastSY, LastSW, LastSH);
                }
            }
        }

        public override void Clean()
        {
            // Buttons are not in Controls, so they are cleaned here before the base cleanup.
            for (int i = 0; i < Buttons.Length; i++)
            {
                Buttons[i].Clean();
            }
            base.Clean();
        }
    }
}
