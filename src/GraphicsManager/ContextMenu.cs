/*
 * A borderless popup window, hidden at start, lists clickable items in one flow layout and opens
 * at the parent window's mouse position. Each added item has its click hooked and stretches the
 * window down to that item's bottom edge, and clicks are passed on to OnItemClick. ShowContext
 * makes the menu the parent's ActiveMenu, hiding any other menu first. Losing focus hides it again
 * through HideContext.
 */
using System;
using System.Threading.Tasks;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects;
using GraphicsManager.Objects.Core;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Desktop;
using GraphicsManager.Enums;

namespace GraphicsManager;

public class ContextMenu : Window
{
	/// <summary>
	/// Every menu shares these settings; the height of 5 is replaced once items are added.
	/// </summary>
	private static NativeWindowSettings set = new NativeWindowSettings
	{
		Title = "ContextMenu",
		WindowBorder = WindowBorder.Hidden,
		APIVersion = new Version(3, 2),
		StartFocused = false,
		Size = new Vector2i(400, 5),
		StartVisible = false,
		SharedContext = null
	};

	private FlowLayout fl;

	private IWindow w;

	/// <summary>
	/// This relies on the flow layout being Controls[0], as the constructor adds it.
	/// </summary>
	public ControlList Items => ((FlowLayout)Controls[0]).Controls;

	public event Func<IRenderObject, Task> OnItemClick;

	public ContextMenu(int Width)
		: base(set)
	{
		base.Size = new Vector2i(Width, 5);
		fl = new FlowLayout(null)
		{
			Size = new Vector2i(Width, 5),
			Anchor = ObjectAnchor.All
		};
		Controls.Add(fl);
		Items.ControlAdded += ItemsOnControlAdded;
		MouseMove += HoverCheck;
		BackgroundColor = new Color4(0, 0, 0, 0);
	}

	private Task ItemsOnControlAdded(int index, IRenderObject arg)
	{
		arg.Clicked += ArgOnClicked;
		Context.MakeCurrent();
		// The height comes from the item just added: an item at Y 40 with height 20 makes the menu
		// 60 tall.
		fl.Size = new Vector2i(base.Size.X, arg.Location.Y + arg.Size.Y);
		base.Size = fl.Size;
		GL.Viewport(0, 0, base.Size.X, base.Size.Y);
		return Task.CompletedTask;
	}

	protected override void OnResize(ResizeEventArgs e)
	{
	}

	protected override void OnFocusedChanged(FocusedChangedEventArgs e)
	{
		base.OnFocusedChanged(e);
		if (!e.IsFocused && w != null)
		{
			HideContext(w, force: true);
		}
	}

	public void HideContext(IWindow Parent, bool force = false)
	{
		// The call is ignored unless this menu is the parent's active one, so a call on a menu
		// that is not showing cannot clear another menu's place.
		if (Parent.ActiveMenu != this)
		{
			return;
		}
		w = null;
		Parent.ActiveMenu = null;
		Context.MakeCurrent();
		base.IsVisible = false;
	}

	public void ShowContext(IWindow Parent)
	{
		w = Parent;
		if (Parent.ActiveMenu == this)
		{
			base.Location = new Vector2i(Parent.Location.X + (int)Parent.MousePosition.X, Parent.Location.Y + (int)Parent.MousePosition.Y);
			base.IsVisible = true;
			base.Focus();
		}
		else
		{
			if (Parent.ActiveMenu != null)
			{
				Parent.ActiveMenu.HideContext(Parent);
			}
			Parent.ActiveMenu = this;
			Context.MakeCurrent();
			base.Location = new Vector2i(Parent.Location.X + (int)Parent.MousePosition.X, Parent.Location.Y + (int)Parent.MousePosition.Y);
			base.IsVisible = true;
			base.Focus();
			// Only the branch that makes the menu active resizes the window and draws a frame; a
			// repeat show only moves and focuses it.
			SetWindowSize(base.Size);
			DrawFrame();
		}
	}

	private Task ArgOnClicked(IRenderObject arg)
	{
		if (this.OnItemClick != null)
		{
			return this.OnItemClick.Invoke(arg);
		}
		return Task.CompletedTask;
	}
}
