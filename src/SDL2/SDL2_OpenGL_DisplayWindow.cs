/*
 * Creates an SDL2 window with an OpenGL context and runs the engine's main loop on it. Each loop
 * iteration checks the exit flag, pumps SDL events to the registered keyboard, mouse, gamepad and
 * focus handlers, and renders one frame. Display changes are deferred: public methods and event
 * handlers only write the *_Next fields and set needsTo* flags, and UpdateDisplaySettingsIfNeeded
 * applies them at the start of the next frame. The scene is normally drawn into an offscreen
 * framebuffer at the internal render resolution. BlitToScreenFromFBOAndSwap then scales it into a
 * letterboxed rectangle of the window and swaps.
 */
using System;
using System.Diagnostics;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using AdvanceMath;
using SDL2;
using TE.Graphics;
using TE.OpenGL;
using Timer = TE.PrecisionTimer;

namespace TE.SDL2
{
	/// <summary>
	/// Implements the display window plus the mouse and keyboard event provider interfaces; the
	/// constructor registers the instance in Globals.RenderWindow.
	/// </summary>
	public class SDL2_OpenGL_DisplayWindow : IDisplayWindow, IMouseInputEventProvider, IKeyboardInputEventProvider
	{
		#region Constructor and members

		/// <summary>
		/// Set only by Close and read by ExitIfNeeded at the top of each loop iteration, so an exit
		/// request takes effect between frames rather than in the middle of a render.
		/// </summary>
		bool needsToExit;
		/// <summary>
		/// Raised by the constructor, GoWindowed, GoFullscreenWithSetRes and focus gain;
		/// UpdateDisplaySettingsIfNeeded applies the *_Next values once and then clears it.
		/// </summary>
		bool needsToSwitchDisplayMode;
		/// <summary>
		/// Raised by a resize event or after a display mode switch; consuming it reallocates the
		/// backbuffer textures and notifies the renderer.
		/// </summary>
		bool needsToRebuildFramebuffer;

		/// <summary>
		/// Callers write only the _Next pair; ChangeDisplayMode copies it into the _Current pair
		/// after applying it, so _Current describes what the window has, and comparing the two flag
		/// sets detects a change out of fullscreen.
		/// </summary>
		SDL.SDL_WindowFlags sdlWindowFlags_Current;
		Vector2i resolution_Current;
		SDL.SDL_WindowFlags sdlWindowFlags_Next;
		Vector2i resolution_Next;

		/// <summary>
		/// X comes from the constructor's projection_width and Y is derived from the aspect ratio;
		/// the aspect ratio is never changed after construction.
		/// </summary>
		Vector2D projectionSize;
		Vector2D viewportAspectratio;
		/// <summary>
		/// The OnScreenPixels pair is the letterboxed rectangle inside the window; the Render pair
		/// is the surface the scene is drawn into, which is the FBO when it is in use.
		/// </summary>
		Vector2D viewportSizeOnScreenPixels;
		Vector2D viewportOffsetOnScreenPixels;
		Vector2D viewportOffsetRender;
		Vector2D viewportSizeRender;

		public WindowState stateCurrent { get; private set; }

		/// <summary>
		/// Filled by ChangeDisplayMode and read through Width and Height; it stays zero until the
		/// first display mode switch at the end of the constructor.
		/// </summary>
		Vector2i windowSize;

		IntPtr sdlWindow;
		IntPtr sdlGLContext;

		bool useFBOBackbuffer;
		/// <summary>
		/// Zero means no framebuffer exists; Render checks for zero before binding it.
		/// </summary>
		uint glFramebuffer;

		/// <summary>
		/// Texture names generated in CreateFBO; their storage is allocated, and reallocated at
		/// each size change, in RebuildFBO.
		/// </summary>
		int glColorAttachment;
		int glDepthStencilAttachment;

		public float RenderTime { get; set; }

		public string TitleText { get; set; }

		public int Width
		{
			get { return windowSize.X; }
		}

		public int Height
		{
			get { return windowSize.Y; }
		}

		public bool Fullscreen
		{
			get { return stateCurrent == WindowState.Fullscreen; }
		}

		WindowState stateBeforeMinimized = WindowState.Maximized;

		bool vSynced;

		public bool VSync
		{
			get { return vSynced; }
			set
			{
				// The requested value is stored even when the switch fails, so
				// UpdateDisplaySettingsIfNeeded does not retry it on every frame.
				vSynced = value;
				Log.Write("Switching Vsync.");
				if (value == true)
				{
					// On OSX only a swap interval of 1 is requested. Elsewhere -1 (adaptive sync,
					// where late frames tear instead of waiting) is tried first, falling back to
					// 1. SDL_GL_SetSwapInterval returns 0 on success and -1 on failure.
					if (OperatingSystemInfo.CurrentOS == OperatingSystem.OSX)
					{
						Log.Write("  Enabling standard VSync.");
						VsyncSwitchedSuccesfully = 0 == SDL.SDL_GL_SetSwapInterval(1);
					}
					else
					{
						if (-1 != SDL.SDL_GL_SetSwapInterval(-1))
						{
							VsyncSwitchedSuccesfully = true;
							Log.Write("  Enabling EXT_swap_control_tear VSync.");
						}
						else
						{
							Log.Write("  EXT_swap_control_tear unsupported. Falling back to standard VSync.");
							// SDL keeps its last error string until it is cleared; without this,
							// the rejected -1 request would be reported by the next
							// CheckForSDL2Errors against an unrelated call.
							SDL.SDL_ClearError();
							VsyncSwitchedSuccesfully = 0 == SDL.SDL_GL_SetSwapInterval(1);
						}
					}
				}
				else
				{
					Log.Write("  Disabling VSync!");
					VsyncSwitchedSuccesfully = 0 == SDL.SDL_GL_SetSwapInterval(0);
				}
				
				if (VsyncSwitchedSuccesfully)
				{
					Log.Write("  Vsync switch succeeded.");
				}
				else
				{
					Log.Write("  Vsync switch failed.");
				}
			}
		}

		public bool VsyncSwitchedSuccesfully { get; private set; }

		public Vector2D ViewportSizeOnScreenpixels
		{
			get { return viewportSizeOnScreenPixels; }
		}

		public Vector2D ViewportOffsetOnScreenpixels
		{
			get { return viewportOffsetOnScreenPixels; }
		}

		public Vector2D ViewportSize
		{
			get { return viewportSizeRender; }
		}

		public Vector2D ViewportOffset
		{
			get { return viewportOffsetRender; }
		}

		public Vector2D ViewportAspectratio
		{
			get { return viewportAspectratio; }
			set { throw new NotImplementedException(); }
		}

		public Vector2D ProjectionSize
		{
			get { return projectionSize; }
		}

		public float ProjectionWidth
		{
			get { return projectionSize.X; }
			set { throw new NotImplementedException(); }
		}

		public Vector2i WindowCenterOnScreen
		{
			// Example: window at (100, 50) with size 1280x720 gives (100 + 640, 50 + 360) = (740,
			// 410).
			get { return WindowTopLeft + WindowCenterFromTopLeftWindowCorner; }
		}

		public Vector2i ClientCenterOnScreen
		{
			get { return ClientTopLeft + WindowCenterFromTopLeftWindowCorner; }
		}

		public Vector2i WindowCenterFromTopLeftWindowCorner
		{
			// Integer division rounds odd sizes down: a 1281-wide window gives 640.
			get { return new Vector2i(Width / 2, Height / 2); }
		}

		public Vector2i WindowTopLeft
		{
			get
			{
				int x, y;
				// Queried from SDL on every access; nothing is cached.
				SDL.SDL_GetWindowPosition(sdlWindow, out x, out y);
				return new Vector2i(x, y);
			}
		}

		public Vector2i ClientTopLeft
		{
			get
			{
				// NOTE: This is only valid in a window without border and title!!!
				return WindowTopLeft;
			}
		}

		public bool IsFocused { get; private set; }

		#endregion

		PrecisionTimer renderTimer = new PrecisionTimer();
		AverageFpsCalculator averageFpsCalculator = new AverageFpsCalculator(15);

		/// <summary>
		/// Order matters here: GL attributes must be set before the window is created, the context
		/// must exist before GL.LoadAll, and the FBO and viewport need GL loaded. A rect with zero
		/// width or height means the window is centred rather than placed at rect.x, rect.y.
		/// </summary>
		public SDL2_OpenGL_DisplayWindow(Vector2D viewportAspectratio, float projection_width, int xres, int yres, bool isFullScreen, string title, SDL.SDL_Rect rect = new SDL.SDL_Rect())
		{
			Log.Write("Setting up " + (isFullScreen ? "fullscreen" : "") + " window with resolution " + xres + "x" + yres, DebugLevel.Info);

			Globals.RenderWindow = this;

			// Get desktop resolution height to clamp.
			if (PrivateConfig.FBOScaledFullscreen || !ProfileManager.CommonSettingsProfile.IsFullscreen)
			{
				// When either axis exceeds the desktop, both axes of the profile are replaced and
				// written back. Example: a profile of 2560x1080 on a 1920x1080 desktop becomes
				// 1920x1080. The profile values then override xres and yres.
				var desktopRes = DisplayHelper.GetDesktopResolution(true);
				if (ProfileManager.CommonSettingsProfile.XResolution > desktopRes.X || ProfileManager.CommonSettingsProfile.YResolution > desktopRes.Y)
				{
					ProfileManager.CommonSettingsProfile.XResolution = desktopRes.X;
					ProfileManager.CommonSettingsProfile.YResolution = desktopRes.Y;
				}
				xres = ProfileManager.CommonSettingsProfile.XResolution;
				yres = ProfileManager.CommonSettingsProfile.YResolution;
			}

			resolution_Next = new Vector2i(xres, yres);

			// FULLSCREEN_DESKTOP makes SDL cover the desktop at its own resolution, which is why
			// ChangeDisplayMode takes windowSize from the desktop in that mode.
			sdlWindowFlags_Next = SDL.SDL_WindowFlags.SDL_WINDOW_OPENGL | SDL.SDL_WindowFlags.SDL_WINDOW_SHOWN | SDL.SDL_WindowFlags.SDL_WINDOW_INPUT_FOCUS | SDL.SDL_WindowFlags.SDL_WINDOW_MOUSE_FOCUS;
			if (isFullScreen)
			{
				sdlWindowFlags_Next |= SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP;
			}

			///////// Init SDL.
			Log.Write("   Calling 'SDL2_InitHelper.SDL2_InitIfNeeded'");
			SDL2_InitHelper.SDL2_InitIfNeeded();

			// Requests 8 bits per RGBA channel, a 24-bit depth buffer, an 8-bit stencil buffer and
			// double buffering; SDL reads these when choosing the pixel format in
			// SDL_CreateWindow.
			SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_RED_SIZE, 8);
			SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_GREEN_SIZE, 8);
			SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_BLUE_SIZE, 8);
			SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_ALPHA_SIZE, 8);
			SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_DEPTH_SIZE, 24);
			SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_STENCIL_SIZE, 8);
			SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_DOUBLEBUFFER, 1);

			resolution_Next = new Vector2i(xres, yres);

			Log.Write("   Calling 'SDL.SDL_CreateWindow'");
			// needed to fix this: WindowSize is valid only if windowsState is not equal with FullScreen 
			if (rect.w != 0 && rect.h != 0)
			{
				// The rect caps the size. Example: a 1920x1080 request with a 1280x720 rect
				// creates a 1280x720 window at the rect's position.
				xres = Math.Min(xres, rect.w);
				yres = Math.Min(yres, rect.h);
				this.sdlWindow = SDL.SDL_CreateWindow(title, rect.x, rect.y, xres, yres, sdlWindowFlags_Next);
			}
			else
			{
				this.sdlWindow = SDL.SDL_CreateWindow(title, SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED, xres, yres, sdlWindowFlags_Next);
			}
			CheckForSDL2Errors("SDL.SDL_CreateWindow");

			// A null handle triggers one more attempt with multisampling attributes set to zero,
			// repeating the same placement logic.
			if (this.sdlWindow == IntPtr.Zero)
			{
				Log.Write("      Error creating window. Attempting to create window without multisampling.");
				// OSX fallback
				SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_MULTISAMPLEBUFFERS, 0);
				SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_MULTISAMPLESAMPLES, 0);

				Log.Write("   Calling 'SDL.SDL_CreateWindow'");
				// needed to fix this: WindowSize is valid only if windowsState is not equal with FullScreen 
				if (rect.w != 0 && rect.h != 0)
				{
					xres = Math.Min(xres, rect.w);
					yres = Math.Min(yres, rect.h);
					this.sdlWindow = SDL.SDL_CreateWindow(title, rect.x, rect.y, xres, yres, sdlWindowFlags_Next);
				}
				else
				{
					this.sdlWindow = SDL.SDL_CreateWindow(title, SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED, xres, yres, sdlWindowFlags_Next);
				}
				CheckForSDL2Errors("SDL.SDL_CreateWindow");

				if (this.sdlWindow == IntPtr.Zero)
				{
					Log.Write("      Error creating window. 'SDL_CreateWindow' returned NULL. Exiting.", DebugLevel.Error);
				}
			}

			Log.Write("      SDL window handle: " + this.sdlWindow.ToInt64().ToStringInvariant());

			///////// Create OpenGL Context.
			Log.Write("   Calling 'SDL.SDL_GL_CreateContext'");
			this.sdlGLContext = SDL.SDL_GL_CreateContext(this.sdlWindow);
			CheckForSDL2Errors("SDL.SDL_GL_CreateContext");

			Log.Write("      OpenGL context handle: " + this.sdlGLContext.ToInt64().ToStringInvariant());

			///////// Give the SDL2 created OpenGL context to OpenTK again to use by the TE.OpenGL.
			new OpenTK.Graphics.GraphicsContext(new OpenTK.ContextHandle(sdlGLContext), SDL.SDL_GL_GetProcAddress, () => new OpenTK.ContextHandle(SDL.SDL_GL_GetCurrentContext()));

			///////// Rebind to GL commands using OpenTK.
			Log.Write("   Calling 'GL.LoadAll'");
			OpenTK.Graphics.OpenGL.GL.LoadAll();
			// If the GL check fails, the constructor returns before the viewport, FBO and display
			// mode are set up.
			bool res = OpenGL_GraphicsCore.OpenGL_InitCheck();
			if (!res)
			{
				Log.Write("Exiting.");
				ExitHelper.Exit();
				return;
			}

			///////// Disable SDL2 screensaver.
			Log.Write("   Calling 'SDL.SDL_DisableScreenSaver'");
			SDL.SDL_DisableScreenSaver();

			///////// Set up the viewport and projection matrix.
			this.viewportAspectratio = viewportAspectratio;
			projectionSize.X = projection_width;

			// Example: projection_width 1920 with aspect (16, 9) gives 1920 / 16 * 9 = 1080.
			projectionSize.Y = projection_width / viewportAspectratio.X * viewportAspectratio.Y;

			// Width, Height and resolution_Current are still zero at this point; the
			// ResizeViewportNow call inside the mode switch below recomputes the viewport with
			// real sizes.
			ResizeViewportNow();

			// CreateFBO only generates names; the textures get their size when the mode switch
			// below raises needsToRebuildFramebuffer.
			useFBOBackbuffer = true;
			if (useFBOBackbuffer)
			{
				CreateFBO();
			}

			// Forces the first ChangeDisplayMode, which sizes the window, fills windowSize and
			// resolution_Current, and then builds the FBO.
			needsToSwitchDisplayMode = true;

			UpdateDisplaySettingsIfNeeded();
		}

		public void Run()
		{
			// The loop has no break; it ends only through ExitHelper, reached from ExitIfNeeded or
			// from an SDL_QUIT event.
			while (true)
			{
				// Handle quit request and SDL2 events.
				ExitIfNeeded();
				HandleSDL2Events();

				// Render.
				RenderFrame();
			}
		}

		private void RenderFrame()
		{
			if (Debugger.IsAttached)
			{
				// Let exceptions happen if debugger is attached so we can break on them.
				Render();
			}
			else
			{
				// Catch all exceptions to avoid immediate exit to desktop.
				try
				{
					Render();
				}
				catch (Exception exc)
				{
					// The exception is only logged, and Run continues with the next frame.
					Log.Write("An exception occured in engine render loop:", exc, DebugLevel.Error);
				}
			}
		}

		private void Render()
		{
			// Runs first so that mode switches and FBO rebuilds happen between frames, before
			// anything binds the framebuffer.
			UpdateDisplaySettingsIfNeeded();

			if (useFBOBackbuffer)
			{
				// While the loading bar is drawn, the FBO is left unbound, so the bar goes
				// straight to the window and is presented by a plain swap below.
				if (ThreadManager.CurrentRenderedState.renderingLoadingBar == false)
				{
					if (glFramebuffer != 0)
					{
						FBOHelper.BindFramebuffer(FramebufferTarget.FramebufferExt, glFramebuffer);
					}
				}
			}

			// Get time elapsed since last frame.
			renderTimer.GetDeltaSeconds();

			// Game window render.
			GameStateController.OnRenderFrame();

			// Blit to screen from backbuffer.
			if (useFBOBackbuffer)
			{
				if (ThreadManager.CurrentRenderedState.renderingLoadingBar == false)
				{
					if (glFramebuffer != 0)
					{
						BlitToScreenFromFBOAndSwap();
					}
					else
					{
						SDL.SDL_GL_SwapWindow(this.sdlWindow);
					}
				}
				else
				{
					SDL.SDL_GL_SwapWindow(this.sdlWindow);
				}
			}
			else
			{
				SDL.SDL_GL_SwapWindow(this.sdlWindow);
			}
			UpdateManager.OnRenderFinished();

			// Store time elapsed since last frame and waited for wake for fps print after a S, when we've drawn the frame.
			RenderTime = renderTimer.GetDeltaSeconds();
			// Example: RenderTime 0.016 s gives 62.5 fps into the average of the calculator.
			averageFpsCalculator.UpdateAverageFps(1.0 / RenderTime);

			// Check asset update.
			UpdatedAssetPoller.LookForUpdatedAssets();
		}

		private void HandleSDL2Events()
		{
			SDL.SDL_Event events;
			// Drains every queued event each frame before rendering.
			while (SDL.SDL_PollEvent(out events) == (int)SDL.SDL_bool.SDL_TRUE)
			{
				switch (events.type)
				{
					case SDL.SDL_EventType.SDL_KEYDOWN:
						{
							// Scancodes identify physical key positions, independent of keyboard
							// layout. Key presses go to both the game and menu receivers and then
							// to the debug handler; key releases skip the debug handler.
							var key = events.key.keysym.scancode.ToKey();
							if (keyboardInputReceiver != null)
							{
								keyboardInputReceiver.KeyDown(key);
							}
							if (keyboardInputReceiverMenu != null)
							{
								keyboardInputReceiverMenu.KeyDown(key);
							}

							DebugUtilities.KeyDownHandler(key);
							break;
						}
					case SDL.SDL_EventType.SDL_KEYUP:
						{
							var key = events.key.keysym.scancode.ToKey();
							if (keyboardInputReceiver != null)
							{
								keyboardInputReceiver.KeyUp(key);
							}
							if (keyboardInputReceiverMenu != null)
							{
								keyboardInputReceiverMenu.KeyUp(key);
							}
							break;
						}

					case SDL.SDL_EventType.SDL_MOUSEWHEEL:
						{
							if (mouseInputReceiver != null)
							{
								// Only the vertical wheel axis is forwarded.
								mouseInputReceiver.MouseScroll(events.wheel.y);
							}
							if (mouseInputReceiverMenu != null)
							{
								mouseInputReceiverMenu.MouseScroll(events.wheel.y);
							}
							break;
						}

					// Window events.
					case SDL.SDL_EventType.SDL_WINDOWEVENT:
						{
							if (events.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_GAINED)
							{
								Log.Write("Window gained focus");
								IsFocused = true;
								// Re-applies sdlWindowFlags_Next on the next frame, restoring the
								// fullscreen mode that is dropped on focus loss.
								needsToSwitchDisplayMode = true;
								if (!PrivateConfig.DontPauseOnLostFocus)
								{
									SoundManager.Core.MasterVolume = 1f;
								}

								SDL.SDL_DisableScreenSaver();
							}
							else if (events.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_LOST)
							{
								Log.Write("Window lost focus.");
								IsFocused = false;
								// Passing 0 makes the window windowed without touching
								// sdlWindowFlags_Next, so the requested mode is restored on
								// regaining focus.
								SDL.SDL_SetWindowFullscreen(sdlWindow, 0);
								if (!PrivateConfig.DontPauseOnLostFocus)
								{
									var gc = ScriptFunctions.GameController;
									if (gc != null)
									{
										// The game pauses only outside menus, but the sound is
										// muted whenever the option allows it, even with no game
										// controller.
										if (!Globals.inMenu)
										{
											gc.Pause();
										}
									}
									SoundManager.Core.MasterVolume = 0f;
								}
								SDL.SDL_EnableScreenSaver();
							}
							else if (events.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_RESIZED)
							{
								// Only the framebuffer is rebuilt; windowSize and the viewport
								// rectangles keep the values from the last mode switch.
								needsToRebuildFramebuffer = true;
							}
							else if (events.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_SIZE_CHANGED)
							{
							}
							else if (events.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_ENTER)
							{
								SDL.SDL_DisableScreenSaver();
							}
							else if (events.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_LEAVE)
							{
								SDL.SDL_EnableScreenSaver();
							}
							break;
						}
					case SDL.SDL_EventType.SDL_QUIT:
						{
							ExitHelper.Exit();
							break;
						}
					case SDL.SDL_EventType.SDL_JOYDEVICEADDED:
						{
							GamepadInputManager.OnJoystickConnected(events.jdevice.which);
							break;
						}
					case SDL.SDL_EventType.SDL_JOYDEVICEREMOVED:
						{
							GamepadInputManager.OnJoysticDisconnected(events.jdevice.which);
							break;
						}
				}
			}
		}

		/// <summary>
		/// Called at the start of each Render and once from the constructor. It checks vsync, then
		/// a pending mode switch, then a pending FBO rebuild; the switch raises the rebuild flag,
		/// so both happen in the same call.
		/// </summary>
		private void UpdateDisplaySettingsIfNeeded()
		{
			// Process display setting changes, if any.
			if (vSynced != ProfileManager.CommonSettingsProfile.IsVsyncEnabled)
			{
				VSync = ProfileManager.CommonSettingsProfile.IsVsyncEnabled;
			}

			if (needsToSwitchDisplayMode)
			{
				ChangeDisplayMode();
				ResizeViewportNow();
				// The mode switch can change resolution_Current and with it ViewportSize, which is
				// the FBO size, so the textures must be reallocated.
				needsToRebuildFramebuffer = true;
				needsToSwitchDisplayMode = false;
			}

			if (needsToRebuildFramebuffer)
			{
				if (useFBOBackbuffer)
				{
					RebuildFBO();
				}
				if (GraphicsManager.Renderer != null)
				{
					GraphicsManager.Renderer.OnNeedsFramebufferRebuild();
				}
				needsToRebuildFramebuffer = false;
			}
		}

		private void ExitIfNeeded()
		{
			if (needsToExit)
			{
				ExitHelper.ExitForReal();
			}
		}

		/// <summary>
		/// Fits the aspect ratio inside the window: full width first, then full height if that is
		/// too tall. Example with 16:9 and a 1920x1200 window: 1920x1080, Y offset 60. With a
		/// 2560x1080 window: 1440 &gt; 1080, so 1920x1080, X offset 320. The render size uses
		/// resolution_Current.X, and its offset is zero with an FBO because the FBO is its own
		/// surface.
		/// </summary>
		public void ResizeViewportNow()
		{
			Vector2D tmpViewportSize = new Vector2D(Width, Width / viewportAspectratio.X * viewportAspectratio.Y);
			if (tmpViewportSize.Y > Height)
			{
				tmpViewportSize.Y = Height;
				tmpViewportSize.X = (int)(tmpViewportSize.Y / viewportAspectratio.Y * viewportAspectratio.X);
			}

			viewportSizeOnScreenPixels = tmpViewportSize;
			viewportOffsetOnScreenPixels.X = (int)((Width - tmpViewportSize.X) / 2.0f);
			viewportOffsetOnScreenPixels.Y = (int)((Height - tmpViewportSize.Y) / 2.0f);

			viewportSizeRender = new Vector2D(resolution_Current.X, resolution_Current.X / viewportAspectratio.X * viewportAspectratio.Y);

			viewportOffsetRender = useFBOBackbuffer ? new Vector2D() : viewportOffsetOnScreenPixels;

			GL.Viewport((int)viewportOffsetRender.X, (int)viewportOffsetRender.Y, (int)viewportSizeRender.X, (int)viewportSizeRender.Y);
		}

		public void GoWindowed(int width, int height, int xpos, int ypos)
		{
			// Only records the request; the window changes when the next frame calls
			// UpdateDisplaySettingsIfNeeded.
			this.resolution_Next = new Vector2i(width, height);
			this.sdlWindowFlags_Next &= ~SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP;
			needsToSwitchDisplayMode = true;
		}

		public void Maximize()
		{
			throw new NotImplementedException("Unstable");
		}

		public void Minimize()
		{
			// Pushes a synthetic focus-lost event, so the next HandleSDL2Events runs the same path
			// as a real focus loss: fullscreen dropped, game paused and sound muted.
			SDL.SDL_Event evt = new SDL.SDL_Event();
			evt.type = SDL.SDL_EventType.SDL_WINDOWEVENT;
			evt.window.windowEvent = SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_LOST;
			SDL.SDL_PushEvent(ref evt);
		}

		public void GoFullscreenWithSetRes(int width, int height, int bitsperpixel, float refreshrate)
		{
			// Same deferred path as GoWindowed, but sets the fullscreen bit.
			this.resolution_Next = new Vector2i(width, height);
			this.sdlWindowFlags_Next |= SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP;
			needsToSwitchDisplayMode = true;
		}

		public void GoFullscreenWithMaxRes()
		{
			throw new NotImplementedException("Unstable");
		}

		public void Close()
		{
			needsToExit = true;
		}
		public float AverageFps
		{
			get { return (float)averageFpsCalculator.Fps; }
		}
		public bool IsMouseInWindow
		{
			// Reports window focus, not the pointer position.
			get { return IsFocused; }
		}

		public void ShowMessagebox(string title, string message)
		{
			SDL.SDL_ShowSimpleMessageBox(SDL.SDL_MessageBoxFlags.SDL_MESSAGEBOX_INFORMATION, title, message, this.sdlWindow);
		}

		public void OnStartFrame()
		{
		}

		#region Helper functions

		public IntPtr RawSDLWindowPointer
		{
			get { return sdlWindow; }
		}

		private void ChangeDisplayMode()
		{
			// Example: a 2560x1440 request on a 1920x1080 desktop is replaced by 1920x1080 before
			// anything is applied.
			var desktopResolution = DisplayHelper.GetDesktopResolution(false);
			if (resolution_Next.X > desktopResolution.X || resolution_Next.Y > desktopResolution.Y)
			{
				resolution_Next = desktopResolution;
			}
			// Switch window flags.
			SDL.SDL_SetWindowFullscreen(this.sdlWindow, (uint)sdlWindowFlags_Next);
			
			// If still windowed, change window size.
			SDL.SDL_SetWindowSize(this.sdlWindow, resolution_Next.X, resolution_Next.Y);

			// To center if needed.
			if (((sdlWindowFlags_Current & SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP) == SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP) && ((sdlWindowFlags_Next & SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP) == 0))
			{
				SDL.SDL_SetWindowPosition(this.sdlWindow, SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED);
			}
			// If staying windowed, compensate with window size.
			else if ((sdlWindowFlags_Next & SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP) == 0)
			{
				int x = 0;
				int y = 0;
				SDL.SDL_GetWindowPosition(sdlWindow, out x, out y);
				SDL.SDL_SetWindowPosition(sdlWindow, x + (resolution_Current.X - resolution_Next.X) / 2, y + (resolution_Current.X - resolution_Next.X) / 2);
				SDL.SDL_SetWindowPosition(sdlWindow, SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED);
			}
			
			// Set window size.
			if ((sdlWindowFlags_Next & SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP) == 0)
			{
				// Windowed mode uses the requested size; fullscreen desktop mode covers the
				// desktop whatever resolution_Next holds.
				windowSize = resolution_Next;
			}
			else
			{
				windowSize = desktopResolution;
			}

			// Committed only after applying, so the next call's fullscreen-to-windowed test
			// compares against what the window actually has.
			resolution_Current = resolution_Next;
			sdlWindowFlags_Current = sdlWindowFlags_Next;
		}

		private static void CheckForSDL2Errors(string callname)
		{
			// SDL's error string persists until cleared; clearing it after reading means each
			// check reports only errors raised since the previous check. An empty string is
			// treated as no error.
			string err = SDL.SDL_GetError();
			SDL.SDL_ClearError();
			if (!string.IsNullOrEmpty(err))
			{
				Log.Write("         SDL2 call '" + callname + "' returned: " + err, DebugLevel.Warning);
			}
		}

		private void CreateFBO()
		{
			Log.Write("Creating backbuffer FBO.");
			// If the core GenFramebuffers call throws, the name is generated through FBOHelper's
			// EXT variant instead.
			try
			{
				GL.GenFramebuffers(1, out this.glFramebuffer);
			}
			catch (Exception)
			{
				Log.Write("Failed!!! Trying EXT_framebuffer.");
				FBOHelper.GenFramebuffers(1, out this.glFramebuffer);
			}
			GL.GenTextures(1, out glColorAttachment);
			GL.GenTextures(1, out glDepthStencilAttachment);
			// Leaves the default framebuffer bound so nothing draws into the FBO before it has
			// storage.
			FBOHelper.BindFramebuffer(FramebufferTarget.FramebufferExt, 0);
		}

		private void RebuildFBO()
		{
			// Both textures are sized to ViewportSize, the internal render resolution, not the
			// window; the blit scales the result to the on-screen rectangle.
			Log.Write("Rebuilding backbuffer FBO - " + ((int)ViewportSize.X).ToStringInvariant() + "x" + ((int)ViewportSize.Y).ToStringInvariant());

			FBOHelper.BindFramebuffer(FramebufferTarget.FramebufferExt, glFramebuffer);

			// Color attachment
			GL.ActiveTexture(TextureUnit.Texture0);
			GL.BindTexture(TextureTarget.Texture2D, this.glColorAttachment);

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMinFilter.Linear);

			// A null data pointer allocates storage without uploading pixels; calling this again
			// on an existing texture reallocates it at the new size.
			GL.TexImage2D(TextureTarget.Texture2D, 0, (OpenTK.Graphics.OpenGL.PixelInternalFormat)All.Rgba, (int)ViewportSize.X, (int)ViewportSize.Y, 0, (OpenTK.Graphics.OpenGL.PixelFormat)All.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
			FBOHelper.FramebufferTexture2D(FramebufferTarget.FramebufferExt, FramebufferAttachment.ColorAttachment0Ext, TextureTarget.Texture2D, (uint)this.glColorAttachment, 0);

			GL.BindTexture(TextureTarget.Texture2D, this.glDepthStencilAttachment);

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMinFilter.Linear);

			// A single Depth24Stencil8 texture holds both depth and stencil and is attached to the
			// combined depth-stencil point; GetDepthBufferGLHandle exposes this texture.
			GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Depth24Stencil8, (int)ViewportSize.X, (int)ViewportSize.Y, 0, PixelFormat.DepthStencil, PixelType.UnsignedInt248, IntPtr.Zero);
			FBOHelper.FramebufferTexture2D(FramebufferTarget.FramebufferExt, FramebufferAttachment.DepthStencilAttachment, TextureTarget.Texture2D, (uint)this.glDepthStencilAttachment, 0);

			// An incomplete framebuffer is only logged; the name is kept and Render still binds it
			// on later frames.
			FramebufferErrorCode status = FBOHelper.CheckFramebufferStatus(FramebufferTarget.FramebufferExt);
			if (status != FramebufferErrorCode.FramebufferComplete)
			{
				Log.Write("   Error creating backbuffer FBO.", new Exception(status.ToString()), DebugLevel.Error);
			}

			FBOHelper.BindFramebuffer(FramebufferTarget.FramebufferExt, 0);
		}

		private void BlitToScreenFromFBOAndSwap()
		{
			// Clears the whole window to black, which forms the letterbox bars. Scissor, stencil
			// and depth tests are switched off so they cannot clip the quad drawn over it.
			GL_StateMachine.ScissorTest = false;
			FBOHelper.BindFramebuffer(FramebufferTarget.FramebufferExt, 0);
			GL.ClearColor(0, 0, 0, 1);
			GL.Clear(ClearBufferMask.ColorBufferBit);

			// Blit to screen.
			GL_StateMachine.StencilTestEnabled = false;
			GL_StateMachine.DepthTestEnabled = false;

			FBOHelper.BindFramebuffer(FramebufferTarget.ReadFramebuffer, glFramebuffer);

			FBOHelper.BindFramebuffer(FramebufferTarget.DrawFramebuffer, 0);

			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadIdentity();
			// Sets up an orthographic projection in on-screen pixel units, with top 0 and bottom
			// at the height, so Y grows downward. Math.Max keeps the volume non-degenerate when
			// the viewport size is zero.
			GL.Ortho(0, Math.Max(1, ViewportSizeOnScreenpixels.X), Math.Max(1, ViewportSizeOnScreenpixels.Y), 0, 0, 12800);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadIdentity();

			GL.Viewport((int)ViewportOffsetOnScreenpixels.X, (int)ViewportOffsetOnScreenpixels.Y, (int)ViewportSizeOnScreenpixels.X, (int)ViewportSizeOnScreenpixels.Y);
			GraphicsManager.Renderer.ShBlit.Enable();
			GraphicsManager.Renderer.ShBlit.SetParameter(0, glColorAttachment);

			// Draw quad.
			GL.Begin(BeginMode.Quads);
			{
				var size = viewportSizeOnScreenPixels;
				// GL texture rows start at the bottom, so the top vertex takes v = 1 to keep the
				// image upright under the downward Y projection.
				GL.TexCoord2(0.0f, 1.0f);
				GL.Vertex2(0, 0);
				GL.TexCoord2(1.0f, 1.0f);
				GL.Vertex2(size.X, 0);
				GL.TexCoord2(1.0f, 0.0f);
				GL.Vertex2(size.X, size.Y);
				GL.TexCoord2(0.0f, 0.0f);
				GL.Vertex2(0, size.Y);
			}
			GL.End();
			GraphicsManager.Renderer.ShBlit.Disable();

			FBOHelper.BindFramebuffer(FramebufferTarget.FramebufferExt, 0);
			SDL.SDL_GL_SwapWindow(this.sdlWindow);
			// Rebinds the FBO after the swap, so later GL calls before the next frame target the
			// backbuffer.
			FBOHelper.BindFramebuffer(FramebufferTarget.FramebufferExt, this.glFramebuffer);
		}
		#endregion

		/*-
		 * The script commands use directly the depth buffer handle.
		 */
		internal int GetDepthBufferGLHandle()
		{
			// Returns the texture name generated in CreateFBO, or zero before it has run.
			return glDepthStencilAttachment;
		}

		/// <summary>
		/// Each receiver slot holds one object; registering again replaces the previous one, and a
		/// null slot is skipped during dispatch.
		/// </summary>
		IMouseInputEventReceiver mouseInputReceiver;
		IMouseInputEventReceiver mouseInputReceiverMenu;

		IKeyboardInputEventReceiver keyboardInputReceiver;
		IKeyboardInputEventReceiver keyboardInputReceiverMenu;
		public void RegisterMouseInputEventReceiver(IMouseInputEventReceiver receiver)
		{
			mouseInputReceiver = receiver;
		}

		public void RegisterMouseInputEventReceiverMenu(IMouseInputEventReceiver receiver)
		{
			mouseInputReceiverMenu = receiver;
		}

		public void RegisterKeyboardInputEventReceiver(IKeyboardInputEventReceiver receiver)
		{
			keyboardInputReceiver = receiver;
		}

		public void RegisterKeyboardInputEventReceiverMenu(IKeyboardInputEventReceiver receiver)
		{
			keyboardInputReceiverMenu = receiver;
		}
	}
}
