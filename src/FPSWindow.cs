/*
 * Hosts an OpenTK game window that lays out, draws and hit-tests a tree of controls in pixel
 * coordinates with the origin at the top left. Resizes flow from OnResize or SetWindowSize through
 * ParentResize into ForceUpdate, which repositions top-level controls by their anchors, redraws at
 * once and flags the frame so OnRenderFrame draws again. Each render frame first runs actions
 * queued by Invoke, then draws every on-screen control into the back buffer and swaps, then hides
 * controls covered by opaque ones through CheckParent. Mouse moves walk the tree top-most first to
 * pick the hovered control and sub hit box and set the cursor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GraphicsManager.Enums;
using GraphicsManager.Interfaces;
using GraphicsManager.Objects;
using GraphicsManager.Objects.Core;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Common.Input;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;

using Rectangle = GraphicsManager.Objects.Core.Rectangle;

using static GraphicsManager.Interfaces.ILabel;

using Debug = System.Diagnostics.Debug;
using System.Runtime.CompilerServices;
namespace GraphicsManager{
		public partial class FPSWindow : GameWindow, IWindow, IParent{
			TitleBar _tb;

			/// <summary>
			/// Rectangles whose background alpha is at or below this count as see-through and never
			/// hide the controls beneath them in CheckParent.
			/// </summary>
			public const float alpha = 0.99607843f;

			public TextureManager TextureManager { get; private set; }

			/// <summary>
			/// Builds a quad in normalized device coordinates from a pixel rectangle, vertices
			/// ordered top-right, bottom-right, bottom-left, top-left; with a texture each vertex
			/// carries five floats (x, y, z, u, v) with the top edge at v = 1, otherwise three.
			/// </summary>
			public float[] RctToFloat(int x,int y,int Width,int Height,bool hasTexture = false,float z = 0) => 
			hasTexture 
			? 	new float[20]	{IntToFloat(x + Width, false),IntToFloat(y, true),z, 1.0f, 1.0f,
								IntToFloat(x + Width, false),IntToFloat(y + Height, true), z, 1.0f, 0.0f,
								IntToFloat(x, false),IntToFloat(y + Height, true),z,0.0f, 0.0f,
								IntToFloat(x, false),IntToFloat(y, true),z, 0.0f, 1.0f}
			:	new float[12]	{IntToFloat(x + Width, false),IntToFloat(y, true),z,
								IntToFloat(x + Width, false),IntToFloat(y + Height, true),z,
								IntToFloat(x, false),IntToFloat(y + Height, true),z,
								IntToFloat(x, false),IntToFloat(y, true),z
								};
			
			public Vector3 PointToVector(float x,float y,float z = 0) => new Vector3(IntToFloat(x,false),IntToFloat(y,true),z);
			
			/// <summary>
			/// Maps a pixel coordinate to clip space using the current window size: for Size.X =
			/// 800, Max = 400 and m = 0.0025, so x = 0 gives -1, 200 gives -0.5, 400 gives 0 and
			/// 800 gives 1. With Invert the Y axis flips, so for Size.Y = 600, y = 0 gives 1 and y
			/// = 600 gives -1.
			/// </summary>
			public float IntToFloat(float p,bool Invert = false){
				var Max = Math.Round((Invert ? Size.Y : Size.X) / 2d, 1);
				var m = Math.Round(1d / Max, 15);
				if(p == Max){
					return 0;
				}else if(Invert && p > Max){
					return (float)((p - Max) * m * -1);
				}
				if(!Invert && p > Max){
					return (float)((p - Max) * m);
				}
				return Invert ? (float)(1 - p * m) : (float)((1 - p * m) * -1);
			}
			/// <summary>
			/// Inverse of IntToFloat: for Size.X = 800, m = 400, so -1 maps to 800 - 400 * 2 = 0,
			/// -0.5 to 200 and 1 to 800; with Invert and Size.Y = 600, -1 maps to 600 and 1 to 0.
			/// An input of exactly 0 returns the midpoint truncated to an integer.
			/// </summary>
			public float FloatToInt(float p,bool Invert = false){
				float Max = Invert ? Size.Y : Size.X;
				var m = Math.Round(Max / 2d,15);
				if(p == 0)return (int)m;
				if(Invert && p < 0){
					p *= -1;p++;
					return (float)(m * p);
				}
				if(!Invert && p < 0){
					p *= -1;p ++;
					return (float)(Max - m * p);
				}
				return (Invert 
						? (float)(m - p * m) 
						: (float)(p * m + m)
						);
			}
			
			public float IntToWindow(float Point, bool Y = false) => Point;

			public IParent Parent { get; }

			public MouseCursor HoverMouse { get; set; } = MouseCursor.Default;

			public Vector2 LocationAsFloat { get; }

			public bool ShowMissingChar { get; set; }

			public Objects.Core.ControlList Controls { get; }

			public Vector2i Position {get;} = new Vector2i(0);

			public TitleBar CustomeTitleBar { get{ return _tb;} set{_tb = value;} }
			/// <summary>
			/// Current client size in pixels, set by OnResize and SetWindowSize; layout, scissoring
			/// and blits all measure against it rather than Size.
			/// </summary>
			public Vector2i CS {get;private set;}
			public Matrix4 WindowSizeMatrix {get;private set;}
			public Color4 BackgroundColor {get; set;}
			public bool LastFrameIsResize{get;private set;}
			/// <summary>
			/// Receives forwarded key and text input; while null, keys only reach the F11 handling.
			/// </summary>
			public IRenderObject focused {get; set;}
			WindowState last;
			public bool CustomF11;
			/// <summary>
			/// fs tracks whether F11 has switched to full screen; os and loc hold the size and
			/// location restored in CustomF11 mode.
			/// </summary>
			bool fs;
			Vector2i os;
			Vector2i loc;

			/// <summary>
			/// Centers the window in the client area of monitor number mon, which must be a valid
			/// index: a 1920-wide area starting at 0 and an 800-wide window give x = 560. A window
			/// larger than the area is pinned to the area's top-left corner.
			/// </summary>
			public void CenterWindow(int mon){
				var movingTo = Monitors.GetMonitors()[mon];
				var Closest = movingTo.ClientArea;
				
				var loc_x = (Closest.Min.X + Closest.Max.X - Size.X) / 2;
				var loc_y = (Closest.Min.Y + Closest.Max.Y - Size.Y) / 2;

				// CoerceToClosest
				if (loc_x < Closest.Min.X) loc_x = Closest.Min.X;
				if (loc_y < Closest.Min.Y) loc_y = Closest.Min.Y;

				ClientRectangle = new Box2i(loc_x, loc_y, loc_x + Size.X, loc_y + Size.Y);


			}

			void OnTextInputEvent(TextInputEventArgs obj){
				if(focused != null)
				focused.SendClipEvent(obj.AsString);
			}
			
			/// <summary>
			/// The focused control sees every key, F11 included, before the toggle below runs; a
			/// fixed border disables the toggle.
			/// </summary>
			unsafe void OnKeyDownEvent(KeyboardKeyEventArgs obj){
				if(focused != null)focused.SendKeyEvent(obj);
				if(obj.Key != Keys.F11 || WindowBorder == WindowBorder.Fixed)return;


				// In CustomF11 mode full screen is a borderless window covering the first
				// monitor's client area, and the next press restores the saved size and location;
				// otherwise the platform full-screen state is toggled.
				if(CustomF11){
					GLFW.WindowHint(WindowHintBool.AutoIconify,true);

					if(WindowState != WindowState.Normal)last = WindowState; // memorize it.


					if(!fs){
						loc = Location;
						os = Size;

						WindowBorder = WindowBorder.Hidden;
						ClientRectangle = Monitors.GetMonitors()[0].ClientArea;
						
						fs =  true;
					}else{
						WindowBorder = WindowBorder.Resizable;
						GLFW.RestoreWindow(WindowPtr);
						Size = os;
						Location = loc;
						
						fs =  false;
					}
				}else{
					if(!fs){
						WindowState = WindowState.Fullscreen;
						
						fs =  true;
					}else{
						WindowState = WindowState.Normal;

						fs =  false;
					}
				}
			}

			public FPSWindow():this(new(),new()){}

			/// <summary>
			/// The context must be current before shaders load and GL state is enabled. The thread
			/// id recorded here makes InvokeRequired false only on the constructing thread.
			/// </summary>
			public FPSWindow(GameWindowSettings gameWindowSettings, NativeWindowSettings nativeWindowSettings) : base(gameWindowSettings, nativeWindowSettings){
				TextureManager = TextureManager.GetTextureManager(Context, this);
				Context.MakeCurrent();
				Window.LoadShaders(Context);
				Controls = new();
				last = WindowState;
				WindowSizeMatrix = Matrix4.CreateOrthographicOffCenter(0, Size.X, Size.Y, 0, 1, -1);
				initthread = Thread.CurrentThread.ManagedThreadId;
				KeyDown += OnKeyDownEvent;
				TextInput += OnTextInputEvent;
				MouseMove += WhenMouseMove;
				GL.Enable(EnableCap.Blend);
				GL.Enable(EnableCap.ScissorTest);
			}

			/// <summary>
			/// Lays out loaded top-level controls against CS using their anchors, then redraws
			/// immediately; BlockDraw stays set for the whole pass.
			/// </summary>
			public virtual void ForceUpdate(bool resize = false){
				BlockDraw = true;
				for(int i = 0;i < Controls.Length;i++){
					if(Controls[i].Loaded){
						bool Top = (Controls[i].Anchor & ObjectAnchor.Top) == ObjectAnchor.Top;
						bool Left = (Controls[i].Anchor & ObjectAnchor.Left) == ObjectAnchor.Left;
						bool Right = (Controls[i].Anchor & ObjectAnchor.Right) == ObjectAnchor.Right;
						bool Bottom = (Controls[i].Anchor & ObjectAnchor.Bottom) == ObjectAnchor.Bottom;
						// A control with no vertical or no horizontal anchor is given Top or Left
						// permanently, so it keeps its location on that axis.
						if(!Top && !Bottom){
							Controls[i].Anchor |= ObjectAnchor.Top;
							Top = true;
						}
						if(!Left && !Right){
							Controls[i].Anchor |= ObjectAnchor.Left;
							Left = true;
						}

						int x,y,w,h;
						bool doSizeCheck = false;
						bool fullX = false;
						// PreventWidthChange keeps the width and shifts the control by half the
						// slack between its left edge and its right distance: CS.X = 1000,
						// Location.X = 100, Distance.X = 100, Size.X = 200 gives x = 100 + 600 / 2
						// = 400.
						if((Controls[i].Anchor & ObjectAnchor.PreventWidthChange) == ObjectAnchor.PreventWidthChange){
							fullX = true;
							x = Controls[i].Location.X + (CS.X - Controls[i].Distance.X - Controls[i].Size.X - Controls[i].Location.X) / 2;
							w = Controls[i].Size.X;
						}else{
							// Otherwise Left pins x, Right alone keeps the right gap, and Left
							// plus Right stretches: CS.X = 1000, Location.X = 100, Distance.X = 50
							// gives w = 850. doSizeCheck is set on this path even when the width
							// stays the same.
							doSizeCheck = true;
							x = Left ? Controls[i].Location.X : CS.X - Controls[i].Distance.X - Controls[i].Size.X;
							w = Right ? CS.X - Controls[i].Distance.X - x : Controls[i].Size.X;
						}

						if((Controls[i].Anchor & ObjectAnchor.PreventHeightChange) == ObjectAnchor.PreventHeightChange){
							y = Controls[i].Location.Y + (CS.Y - Controls[i].Distance.Y - Controls[i].Size.Y - Controls[i].Location.Y) / 2;
							h = Controls[i].Size.Y;

						}else{
							y = Top ? Controls[i].Location.Y : CS.Y - Controls[i].Distance.Y - Controls[i].Size.Y;
							h = Bottom ? CS.Y - Controls[i].Distance.Y - y : Controls[i].Size.Y;
						}

						// Children of a parent control are re-laid out only when its width may
						// stretch or its size actually changed.
						if(Controls[i].Size.X != w || Controls[i].Size.Y != h)doSizeCheck = true;


						Controls[i].SetSize(w,h);
						Controls[i].SetLocation(x,y);
						// After a centering move the control's stored distance is refreshed from
						// this window.
						if(fullX)Controls[i].ForceDistanceUpdate(this);

						if(Controls[i] is IParent parent && doSizeCheck)parent.ParentResize();

					}
				}
				if(resize)
					ResizeFrameP1();
				else
					FrameP1();
				CheckParent(this);
				// Makes the next OnRenderFrame draw one extra frame into the back buffer.
				LastFrameIsResize = true;
				BlockDraw = false;
			}
			public virtual void ResizeFrameP1(){
				Context.MakeCurrent(); // very important!

				Frame++;
				if(LogFrames)Console.WriteLine($"Drawing Frame: {Frame}");
				SubFrameCount = 0;

				DrawNewResizeFrameToBackBuffer();

				Context.SwapBuffers();
			}
			/// <summary>
			/// Clears to BackgroundColor and draws each on-screen control, loading any not yet
			/// loaded first with BlockDraw set; parents get ResizeDraw, and the scissor is reset
			/// after each parent because its drawing may narrow it.
			/// </summary>
			public virtual void DrawNewResizeFrameToBackBuffer(){
				GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
				GL.BlendFunc(0,BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

				GL.ClearColor(BackgroundColor.R,BackgroundColor.G,BackgroundColor.B,BackgroundColor.A);

				LastSW = CS.X;
				LastSH = CS.Y;

				GL.Scissor(0,0,CS.X,CS.Y);
				GL.Clear(ClearBufferMask.ColorBufferBit);
				
				for (int i = 0; i < Controls.Length;i++){
					if(!Controls[i].Loaded){
						BlockDraw = true;
						Controls[i].LoadToParent(this,this);
						BlockDraw = false;
					}
					// Only controls whose rectangle touches the window are drawn; one whose right
					// edge is exactly x = 0 still counts.
					if((Controls[i].Location.X < CS.X 
					&& Controls[i].Location.Y < CS.Y) 
					&& (Controls[i].Location.X + Controls[i].Size.X >= 0 
					&& Controls[i].Location.Y + Controls[i].Size.Y >= 0)
					){
						if(Controls[i] is IParent C){
							C.ResizeDraw(0,0,0,0,CS.X,CS.Y);
							GL.Scissor(0,0,CS.X,CS.Y);
						}else{
							Controls[i].Draw(0,0,0,0,CS.X,CS.Y);
						}
					}
				}
			}
			int frame = 0;

			public int OldWidth { get; }

			public int OldHeight { get; }



			public List<Window> Windows = new();

			public IRenderObject HoveringControl {get;set;}

			public void ParentResize(){
				ForceUpdate(true);
			}

			public virtual void ResizeDraw(int x,int y,int sx,int sy,int sw,int sh){

			}
			public void CopyFromFrontToBack(){
				CopyFromFrontToBack(0,0,CS.X,CS.Y,0,0); // GL.Finish() is not needed, as BlitFramebuffer waits for the result automatic
			}
			/// <summary>
			/// Copies a region from the front buffer to the back buffer, flipping from top-left
			/// window coordinates to GL's bottom-left origin: with CS.Y = 600, y = 100 and height =
			/// 50 the source rows are 450 to 500.
			/// </summary>
			public virtual void CopyFromFrontToBack(int x,int y,int width,int height,int NewX,int NewY){			
				int sy0 = CS.Y - y - height; // source corner 0
				int sx1 = x + width; // source corner 1
				int sy1 = CS.Y - y; // source corner 1

				int dy0 = CS.Y - NewY - height; // dest corner 0
				int dx1 = NewX + width; // dest corner 1
				int dy1 = dy0 + height; // dest corner 1

				GL.ReadBuffer(ReadBufferMode.Front);
				GL.DrawBuffer(DrawBufferMode.Back);
				GL.BlitFramebuffer(x,sy0,sx1,sy1,NewX,dy0,dx1,dy1,ClearBufferMask.ColorBufferBit, BlitFramebufferFilter.Nearest);
			}
			
			public void ReportSizeUpdate(IRenderObject Control){
			}

			public bool LogFrames { get; set; }
			public int SubFrameCount { get; set; }
			public int Frame { get; set; }
			public bool UseSubFrames { get; set; }
			public bool UseLiveView { get; set; }
			public ContextMenu ActiveMenu { get; set; }

			/// <summary>
			/// The projection maps pixel (0,0) to the top-left corner; the layout and redraw
			/// through ParentResize happen synchronously here, not in the render loop.
			/// </summary>
			protected override void OnResize(ResizeEventArgs e){
				base.OnResize(e);

				WindowSizeMatrix = Matrix4.CreateOrthographicOffCenter(0.0f,e.Width,e.Height,0.0f,1.0f,-1.0f);
				GL.Viewport(0,0,e.Width,e.Height);

				CS = e.Size;
				ParentResize();
			}

			protected override void OnClosing(System.ComponentModel.CancelEventArgs e){
				base.OnClosing(e);
				// Nothing is released when a handler cancelled the close.
				if(e.Cancel)return;
				Context.MakeCurrent();
				GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
				GL.BindVertexArray(0);
				GL.UseProgram(0);

				for(int i = 0;i < Controls.Length;i++){
					Controls[i].Clean();
				}
			}

			/// <summary>
			/// Same steps as OnResize plus setting ClientSize to resize the platform window; CS is
			/// updated first so the layout uses the new size.
			/// </summary>
			public void SetWindowSize(Vector2i s){
				WindowSizeMatrix = Matrix4.CreateOrthographicOffCenter(0.0f,s.X,s.Y,0.0f,1.0f,-1.0f);
				GL.Viewport(0,0,s.X,s.Y);

				CS = s;
				ClientSize = CS;
				ParentResize();
			}

			protected override void OnRenderFrame(FrameEventArgs args){
				// Runs only the actions queued before this frame started; anything enqueued while
				// they run waits for the next frame.
				if(invokes.Any())
				for(int i = 0, count = invokes.Count; i < count;i++){
					invokes.TryDequeue(out var a);a();
				}
				
				FrameP1();
				// WindowLoaded fires once, after the first frame is presented; the Task its
				// handlers return is discarded without awaiting.
				if(!loaded){
					loaded = true;
					WindowLoaded?.Invoke(this);
				}
				// After a layout pass, one more frame is drawn into the back buffer after the
				// swap, without presenting it.
				if(LastFrameIsResize){
					DrawNewFrameToBackBuffer();
					LastFrameIsResize = false;
				}
				CheckParent(this);
			}

			public Rendertype Rendertype {get;set;}

            public bool CanControleUpdate { get; set; }

            public int FPS { get; set; }

			public event Func<FPSWindow,Task> WindowLoaded;
			bool loaded;
			
			void WhenMouseMove(MouseMoveEventArgs obj){
				HoverCheck(obj);
			}
			/// <summary>
			/// Picks the deepest control under the pointer, scanning top-level and child lists from
			/// last to first so later-drawn controls win; once a match is found, later siblings
			/// never replace it but are still visited to update their hover-from-behind flags.
			/// </summary>
			protected virtual void HoverCheck(MouseMoveEventArgs obj){
				IRenderObject CurrentBest = null;
				SubHitBox cbhb = null;
				for(int i = Controls.Length - 1; i >= 0;i--){
					CurrentBest = FindHoveredControl(Controls._internal[i],0,0,CurrentBest);
				}

				if(CurrentBest != HoveringControl){
					var hc = HoveringControl;
					HoveringControl = CurrentBest;
					if(CurrentBest != null){
						CurrentBest.MouseInside = true;
						Cursor = CurrentBest.HoverMouse;
					}else{
						Cursor = HoverMouse;
					}
					if(hc != null){
						hc.MouseInside = false;
					}
				}
				// Runs after the control update, so a change of sub hit box sets the cursor last.
				if(cbhb != HoveringHitBox){
					var hc = this.HoveringHitBox;
					HoveringHitBox = cbhb;
					if(cbhb != null){
						cbhb.MouseInside = true;
						Cursor = cbhb.HoverMouse;
					}else{
						Cursor = HoverMouse;
					}
					if(hc != null){
						hc.MouseInside = false;
					}
				}

				// add_x and addy accumulate parent locations because child locations are relative
				// to their parent; edges count as inside. A miss clears hover-from-behind flags in
				// that whole subtree.
				IRenderObject FindHoveredControl(IRenderObject render, int add_x = 0, int addy = 0, IRenderObject CurrentBest = null){
					if(!render.Visible || render.IgnoreHover || render.Location.X + add_x > obj.X || render.Location.Y + addy > obj.Y 
					|| render.Location.X + render.Size.X + add_x < obj.X || render.Location.Y + render.Size.Y + addy < obj.Y)
					{
						ClearHoverFromBehind(render);
						return CurrentBest;
					}
					if(render.AllowHoverFromBehind){
						render.MouseInside = true;
					}

					if(render is IParent parent){
						for(int i = parent.Controls.Length - 1; i >= 0;i--){
							CurrentBest = FindHoveredControl(parent.Controls._internal[i],add_x + render.Location.X,addy + render.Location.Y,CurrentBest);
						}
					}
					// A parent becomes the match only if none of its children did, and picking a
					// new match drops any earlier sub hit box.
					if(CurrentBest == null){
						cbhb = null;
						CurrentBest = render;
					}
					// Among the match's sub hit boxes the last one under the pointer wins.
					if(render == CurrentBest && CurrentBest.SubHitBoxes.Count > 0){
						foreach(var h in CurrentBest.SubHitBoxes){
							if(!(render.Location.X + h.Location.X + add_x > obj.X || render.Location.Y + h.Location.Y + addy > obj.Y 
							|| render.Location.X + h.Location.X + h.Size.X + add_x < obj.X || render.Location.Y + h.Location.Y + h.Size.Y + addy < obj.Y)){
								cbhb = h;
							}
						}
					}
					return CurrentBest;
				}

				// Clears MouseInside on every object in the subtree that allows hover from behind,
				// and on its sub hit boxes.
				static void ClearHoverFromBehind(IRenderObject ChainObject){
					if(ChainObject is IParent parent){
						for(int i = 0; i < parent.Controls.Length;i++){
							ClearHoverFromBehind(parent.Controls._internal[i]);
						}
					}
					if(ChainObject.AllowHoverFromBehind){
						ChainObject.MouseInside = false;
						if(ChainObject.SubHitBoxes.Count > 0){
							foreach(var h in ChainObject.SubHitBoxes){
								h.MouseInside = false;
							}
						}
					}
				}
			}
			public SubHitBox HoveringHitBox {get;set;}
			public bool BlockDraw { get; set; }

			public void TryDraw(int depth = 0){}
			public bool IgnoreVisForChildren { get; set; }

			/// <summary>
			/// Hides controls below c, from index xx down to 0, that are invisible or lie wholly
			/// inside c once di is added to their positions; partly covered parents are searched
			/// child by child with di grown by their location. Labels, invisible controls and
			/// rectangles not above the alpha threshold hide nothing.
			/// </summary>
			public virtual void CheckParent(IParent p, IRenderObject c, int xx,Vector2i di){
				if((p.IgnoreVisForChildren || p.Controls.Length <= 1 || xx >= p.Controls.Length || c.Visible == false || c is ILabel || (c is Rectangle cr && cr.BackgroundColor.A <= alpha))){return;}
				
				for(int i = xx;i >= 0;i--){
					if(!p.Controls[i].IsVisible || (p.Controls[i].Location.X + di.X >= c.Location.X && p.Controls[i].Location.X + p.Controls[i].Size.X + di.X - c.Size.X <= c.Location.X
					&& p.Controls[i].Location.Y + di.Y >= c.Location.Y && p.Controls[i].Location.Y + p.Controls[i].Size.Y + di.Y - c.Size.Y <= c.Location.Y)){
						p.Controls[i].NotifiNotVisible();
					}else if(p.Controls[i] is IParent p2){
						CheckParent(p2,c,p2.Controls.Length - 1,di + p.Controls[i].Location);
					}
				}
			}

			/// <summary>
			/// Walks each list from top to bottom, checking every control against those drawn
			/// before it (the first has none, as xx becomes -1), then recurses into parents.
			/// </summary>
			public virtual void CheckParent(IParent p){
				for(int i = p.Controls.Length - 1;i >= 0;i--){
					CheckParent(p,p.Controls[i],i-1,new Vector2i(0));
					if(p.Controls[i] is IParent p2){
						CheckParent(p2);
					}
				}
			}



			/// <summary>
			/// Work from other threads can be queued with Invoke, which runs it at the start of the
			/// next render frame.
			/// </summary>
			public bool InvokeRequired {get{return initthread != Thread.CurrentThread.ManagedThreadId;}}

			private int initthread;
			public int LastX { get; }
			public int LastY { get; }
			public int LastSX { get; }
			public int LastSY { get; }
			public int LastSW {get;set;}
			public int LastSH {get;set;}
			ConcurrentQueue<Action> invokes = new ConcurrentQueue<Action>();
			public void Invoke(Action A){
				invokes.Enqueue(A);
			}
			/// <summary>
			/// Same as the resize variant except that every control, parents included, gets Draw.
			/// </summary>
			public virtual void DrawNewFrameToBackBuffer(){

				GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
				GL.BlendFunc(0,BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

				GL.ClearColor(BackgroundColor.R,BackgroundColor.G,BackgroundColor.B,BackgroundColor.A);

				LastSW = CS.X;
				LastSH = CS.Y;
				GL.Scissor(0,0,CS.X,CS.Y);
				GL.Clear(ClearBufferMask.ColorBufferBit);
				for (int i = 0; i < Controls.Length;i++){

					if(!Controls[i].Loaded){
						BlockDraw = true;
						
						Controls[i].LoadToParent(this,this);
						BlockDraw = false;
					}
					var c = Controls[i];
					
					if((c.Location.X < CS.X 
					&& c.Location.Y < CS.Y) 
					&& (c.Location.X + c.Size.X >= 0 
					&& c.Location.Y + c.Size.Y >= 0)
					){
						Controls[i].Draw(0,0,0,0,CS.X,CS.Y);
						if(Controls[i] is IParent){
							GL.Scissor(0,0,CS.X,CS.Y);
						}
					}
				}
			}

			/// <summary>
			/// Draws a complete frame and presents it; Frame counts every presented frame, resize
			/// redraws included.
			/// </summary>
			public virtual void FrameP1(){
				Context.MakeCurrent(); // very important!

				Frame++;
				if(LogFrames)Console.WriteLine($"Drawing Frame: {Frame}");
				SubFrameCount = 0;

				DrawNewFrameToBackBuffer();

				Context.SwapBuffers();
			}
		}
}
