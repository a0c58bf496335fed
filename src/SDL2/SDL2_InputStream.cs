/*
 * Builds each frame's mouse and keyboard state by polling SDL for mouse buttons and the cursor,
 * and reading key flags that KeyDown and KeyUp set. Every button or key slot is routed through the
 * active bindings, which come from a built-in default converter or from the current profile. Each
 * slot then goes through a four-phase Up, JustPressed, Pressed, JustUp cycle. Update runs the
 * mouse, then the keyboard, then the gamepad, and this order matters. UpdateGamepad merges
 * connected pads into the keyboard and mouse states already built this frame and moves the cursor
 * last. The shared static MousePriority flag decides whether the physical mouse or a gamepad stick
 * currently drives the cursor.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Input;
using AdvanceMath;
using AdvanceMath.Geometry2D;
using System.Drawing;
using Xna = Microsoft.Xna.FrameworkMono;

namespace TE.SDL2
{
    public partial class SDL2_InputStream : IInputStream, IMouseInputEventReceiver, IKeyboardInputEventReceiver
    {
        #region Variables
        /// <summary>
        /// Static copy of the cursor position, written at the end of every UpdateMousePos call.
        /// </summary>
        static Vector2D testMousePosition;
        /// <summary>
        /// Taken by UpdateMousePos and SetMousePositionOnNormalizedViewportCoordinates, which both
        /// write mousePosFinal and mouseState.Position.
        /// </summary>
        object mouseLock = new object();
        /// <summary>
        /// Created only when PrivateConfig.GamePadEnabled is set, which is also the only condition
        /// under which Update calls UpdateGamepad.
        /// </summary>
        GamepadInputManager gamepads;
        /// <summary>
        /// When true, defaultBindings replaces the profile bindings everywhere in this class, and
        /// UpdateMouse copies the cursor from InputManager's player-one stream instead of polling
        /// it.
        /// </summary>
        bool useDefaultBindings;
        /// <summary>
        /// Assigned only when useDefaultBindings is requested in the constructor.
        /// </summary>
        InputBindingConverter defaultBindings;


        /// <summary>
        /// Only the lengths of these enum value arrays are read; they bound the per-frame loops
        /// over mouse and key slots.
        /// </summary>
        Array mouseButtons;
        Array keys;
        int mouseButtonCount;
        int keyCount;

        float lastWheelPosition;

        MouseState mouseState;
        MouseState mouseStatePrev;
        KeyboardState keyboardState;
        KeyboardState keyboardStatePrev;

        /// <summary>
        /// Last raw SDL cursor position in window pixels. The Windows path subtracts it to get the
        /// frame's movement, and the other path compares against it to detect any movement.
        /// </summary>
        Vector2i mousePosRawPrev;
        /// <summary>
        /// Virtual cursor relative to the window centre, kept within plus or minus half the window
        /// size on the Windows path. SetMousePositionOnNormalizedViewportCoordinates and
        /// UpdateGamepad write it in this centre-relative form, so the next relative move continues
        /// from their position.
        /// </summary>
        Vector2D mousePosFinal;

        /// <summary>
        /// Starts true so that the first Windows update seeds mousePosRawPrev with the current raw
        /// position, making that frame's delta zero instead of a jump from the origin.
        /// </summary>
        bool usingAbsoluteMousePosition = true;

        /// <summary>
        /// Counts updates on the non-Windows path. Physical movement takes priority back from the
        /// gamepad only once this count is above 2, and taking priority back resets it to 0.
        /// </summary>
        int framesSinceGainedMousePriority;

        /// <summary>
        /// When false, UpdateGamepad sends -1 to each pad instead of the rumbler's output.
        /// </summary>
        bool controlRumble;
        /// <summary>
        /// Scroll steps accumulated by MouseScroll between frames; UpdateMouse moves the total into
        /// WheelDelta and resets it to 0.
        /// </summary>
        int wheel;
        bool[] sdlKeysDown = new bool[132]; //132 is the number of different key types that we have

        #endregion


        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        #region Initialiser.

        public SDL2_InputStream(bool useDefaultBindings, bool controlRumble)
        {
            // SDL must be initialised before the SDL_GetMouseState and SDL_PumpEvents calls made
            // in the update methods.
            SDL2_InitHelper.SDL2_InitIfNeeded();

            //Get bindings
            if (useDefaultBindings)
            {
                this.useDefaultBindings = useDefaultBindings;
                this.defaultBindings = new InputBindingConverter();
            }


            this.controlRumble = controlRumble;

            this.mouseButtons = EnumHelper.GetEnumValues(typeof(MouseButton));
            this.mouseButtonCount = mouseButtons.Length;

            this.keys = EnumHelper.GetEnumValues(typeof(Key));
            this.keyCount = keys.Length;

            mouseState = new MouseState();
            mouseStatePrev = new MouseState();
            keyboardState = new KeyboardState();
            keyboardStatePrev = new KeyboardState();

            // The physical mouse starts in control of the cursor. The backing field is static, so
            // this also resets the flag for every other instance.
            this.MousePriority = true;


            // The rumbler always exists. The pad manager, the combined pad state and the settings
            // are assigned only when gamepads are enabled; otherwise UpdateGamepad is never
            // reached.
            this.GamepadRumbler = new GamepadRumbler();
            if (PrivateConfig.GamePadEnabled)
            {
                this.gamepads = new GamepadInputManager();
                this.GamepadStateCombined = new GamepadInput(Xna.PlayerIndex.One);

                this.GamepadSettings = new GamepadSettings(false, 1f);
            }
        }

        #endregion


        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        #region Public.

        public void Update(float deltatime)
        {
            // UpdateMouse and UpdateKeyboard must run before UpdateGamepad, because the gamepad
            // step merges into the states they have just rebuilt and overwrites the cursor
            // position.
            UpdateMouse();
            UpdateKeyboard();

            if (PrivateConfig.GamePadEnabled)
                UpdateGamepad(deltatime);
        }

        /// <summary>
        /// Takes a position in 0..1 per axis across the window. When the window has focus, it moves
        /// only the internal virtual cursor. Otherwise it converts the position to window
        /// coordinates and asks InputManager.Core to move the cursor.
        /// </summary>
        public void SetMousePositionOnNormalizedViewportCoordinates(Vector2D position)
        {
            lock (mouseLock)
            {
                if (Globals.RenderWindow.IsFocused)
                {
                    Log.Write("END  " + position);

                    // Width and Height are integers, so the halving truncates before the float
                    // conversion: a width of 1281 gives 640.
                    float halfWindowsWidth = Globals.RenderWindow.Width / 2;
                    float halfWindowsHeight = Globals.RenderWindow.Height / 2;


                    // Interpolates from minus to plus half the window. For a 1280-wide window and
                    // X = 0.25 this gives -320, and adding the half width below gives pixel 320.
                    mousePosFinal.X = Matf.LinearInterpolate(-halfWindowsWidth, halfWindowsWidth, position.X);
                    mousePosFinal.Y = Matf.LinearInterpolate(-halfWindowsHeight, halfWindowsHeight, position.Y);

                    mouseState.Position = InputHelper.ClampToViewportF(new Vector2i((int)(mousePosFinal.X + halfWindowsWidth), (int)(mousePosFinal.Y + halfWindowsHeight)));

                }
                else
                {
                    // Without focus, the stored position is set straight from the converted point,
                    // without the centre-relative virtual cursor.
                    System.Drawing.Point pt = InputHelper.RelativeWindowCoordinatesToMousePosInWindowCoordinates(position);
                    this.mouseState.Position.X = pt.X;
                    this.mouseState.Position.Y = pt.Y;

                    InputManager.Core.SetMousePositionOnNormalizedViewportCoordinates(position);
                }
            }

        }

        #region Mouse

        /// <summary>
        /// Rebuilds every mouse slot from the current bindings. A slot is bound either to a
        /// physical mouse button, read from SDL's button mask, or to a key, read from sdlKeysDown.
        /// Each slot's new phase comes from that reading and the phase saved in mouseStatePrev. The
        /// cursor position is then refreshed.
        /// </summary>
        public void UpdateMouse()
        {
            bool mouseIsDown = false;

            // Hands the scroll accumulated since the last frame to this frame's state, then starts
            // a new accumulation.
            mouseState.WheelDelta = wheel;
            wheel = 0;


            // This binding choice is repeated in UpdateKeyboard, MouseDown and MouseUp, so all of
            // them read the same tables.
            InputBindingConverter bindings = this.useDefaultBindings ? this.defaultBindings : ProfileManager.CurrentProfile.InputBindings;
            int[] keyBindings = bindings.MouseKeyBindings;
            int[] mouseBindings = bindings.MouseMouseBindings;
            bool[] isButtonBinded2Mouse = bindings.isMouseButtonBindedToMouse;

            int mButtonMaskX, mButtonMaskY;
            // Only the returned button bitmask is used here; the cursor coordinates are discarded.
            uint mouseButtonDownFlags = global::SDL2.SDL.SDL_GetMouseState(out mButtonMaskX, out mButtonMaskY);


            for (int i = 0; i < this.mouseButtonCount; i++)
            {
                if (isButtonBinded2Mouse[i])
                {
                    // Binding values above 3 are always treated as released; GetMouseIsDown itself
                    // recognises only Left, Right and Middle.
                    if (mouseBindings[i] > 3)
                        mouseIsDown = false;
                    else
                        mouseIsDown = GetMouseIsDown(mouseBindings, i, mouseButtonDownFlags);
                }
                else
                {
                    // A mouse slot bound to a key reads the key's held flag, so a key can act as a
                    // mouse button.
                    int key = keyBindings[i];
                    mouseIsDown = this.sdlKeysDown[key];
                }

                KeyOrButtonState prevState = this.mouseStatePrev.state[i];
                // A button held for three frames and then released for two produces JustPressed,
                // Pressed, Pressed, JustUp, Up.
                if (mouseIsDown)
                {
                    if (prevState == KeyOrButtonState.Up || prevState == KeyOrButtonState.JustUp)
                        mouseState.state[i] = KeyOrButtonState.JustPressed;
                    else
                        mouseState.state[i] = KeyOrButtonState.Pressed;
                }
                else
                {
                    if (prevState == KeyOrButtonState.Pressed || prevState == KeyOrButtonState.JustPressed)
                        mouseState.state[i] = KeyOrButtonState.JustUp;
                    else
                        mouseState.state[i] = KeyOrButtonState.Up;
                }
            }

            // Saves the button phases just computed, so next frame's transitions compare against
            // them.
            mouseState.Copy(ref this.mouseStatePrev);

            // With default bindings, the position and delta are copied from another input stream
            // instead of being polled here.
            if (!this.useDefaultBindings)
                UpdateMousePos();
            else
            {
                //Get info back from the normal input stream
                MouseState m = InputManager.GetInput(Xna.PlayerIndex.One).MouseState;
                this.mouseState.Position = m.Position;
                this.mouseState.PositionDelta = m.PositionDelta;
            }

        }

        /// <summary>
        /// Computes the cursor position while the window has focus. On Windows it emulates relative
        /// mouse movement by accumulating scaled deltas into mousePosFinal and re-centring the OS
        /// cursor every frame. On other systems it maps the absolute OS cursor into the viewport.
        /// In every case it then refreshes the screen and world deltas.
        /// </summary>
        public void UpdateMousePos()
        {
            lock (mouseLock)
            {
                if (Globals.RenderWindow.IsFocused)
                {
                    AdvanceMath.Vector2D halfWindowsDim = new AdvanceMath.Vector2D(Globals.RenderWindow.Width / 2, Globals.RenderWindow.Height / 2);

                    int tempMouseX, tempMouseY;
                    // Pumping SDL events makes SDL_GetMouseState report the current cursor instead
                    // of the position from the last event poll.
                    global::SDL2.SDL.SDL_PumpEvents();
                    uint mouseButtonDownFlags = global::SDL2.SDL.SDL_GetMouseState(out tempMouseX, out tempMouseY);
                    Vector2i mousePosRaw = new Vector2i(tempMouseX, tempMouseY);
                    bool isWindowsOS = (OperatingSystemInfo.CurrentOS == OperatingSystem.Windows);
                    if (isWindowsOS)
                    {
                        if (usingAbsoluteMousePosition)
                        {
                            usingAbsoluteMousePosition = false;
                            mousePosRawPrev = mousePosRaw;
                        }
                        // Raw movement since the last frame. The re-centring further down stores
                        // the post-centring position in mousePosRawPrev, so the warp itself is
                        // never counted as movement.
                        Vector2i mouseMoveDelta = mousePosRaw - mousePosRawPrev;
                        mousePosRawPrev = mousePosRaw;
                        if (mouseMoveDelta.X != 0 || mouseMoveDelta.Y != 0) //mouse delte > 0?
                        {
                            // Any physical movement while the gamepad has priority hands control
                            // back to the mouse.
                            if (!this.MousePriority)
                            {
                                this.MousePriority = true;
                                InputManager.Core.SetMousePosition(new Vector2i((int)mouseState.Position.X, (int)mouseState.Position.Y));//Use mouse position instead of make it snap in position after some time.
                                mousePosRaw = Globals.RenderWindow.ClientTopLeft + new Vector2i((int)mouseState.Position.X, (int)mouseState.Position.Y);
                            }


                            // The profile's mouse speed scales both axes equally. For example,
                            // speed 1.5 turns a raw delta of (4, -2) into (6, -3).
                            float speed = ProfileManager.CurrentProfile.MouseSpeed;

                            float xSpeed = speed;
                            float ySpeed = speed;


                            Vector2D mouseMoveCalc = new Vector2D(mouseMoveDelta.X * xSpeed, mouseMoveDelta.Y * ySpeed);
                            mousePosFinal += mouseMoveCalc;

                            // Keeps the virtual cursor inside the window. With a 1280x720 window,
                            // (636, -3) stays as it is, but (646, -3) becomes (640, -3), which
                            // maps to window pixel (1280, 357) before ClampToViewportF.
                            mousePosFinal.X = Matf.ClampToRange(mousePosFinal.X, -halfWindowsDim.X, halfWindowsDim.X);
                            mousePosFinal.Y = Matf.ClampToRange(mousePosFinal.Y, -halfWindowsDim.Y, halfWindowsDim.Y);

                            this.mouseState.Position = InputHelper.ClampToViewportF(new Vector2i((int)(mousePosFinal.X + halfWindowsDim.X), (int)(mousePosFinal.Y + halfWindowsDim.Y)));

                            // Warping the OS cursor back to the centre lets the next frame measure
                            // a fresh delta instead of stopping at the screen edge.
                            InputManager.Core.CenterMouse();

                            // Re-reads the cursor after the warp, so the next delta is measured
                            // from the centred position.
                            global::SDL2.SDL.SDL_PumpEvents();
                            uint mouseButtonDownFlags2 = global::SDL2.SDL.SDL_GetMouseState(out tempMouseX, out tempMouseY);
                            mousePosRawPrev = new Vector2i(tempMouseX, tempMouseY);

                            // Runs whenever physical movement moved the cursor on this path, as on
                            // the non-Windows path.
                            if (MagnetHelper.Current != null)
                                MagnetHelper.Current.ResetCursorPosition();

                        }
                    }
                    else
                    {
                        // On this path the cursor is absolute: nothing is accumulated, and the raw
                        // position is rescaled on every movement.
                        if (mousePosRaw != mousePosRawPrev)
                        {
                            mousePosRawPrev = mousePosRaw;

                            mousePosRawPrev = mousePosRaw;

                            // Unlike the Windows path, movement takes priority back only after
                            // more than 2 frames have passed since priority was last regained.
                            if (!this.MousePriority && this.framesSinceGainedMousePriority > 2)
                            {
                                this.MousePriority = true;
                                InputManager.Core.SetMousePosition(new Vector2i((int)mouseState.Position.X, (int)mouseState.Position.Y));//Use mouse position instead of make it snap in position after some time.
                                mousePosRaw = new Vector2i((int)mouseState.Position.X, (int)mouseState.Position.Y);
                                this.framesSinceGainedMousePriority = 0;
                            }

                            float cameraOffsetX = Globals.RenderWindow.ViewportOffsetOnScreenpixels.X;
                            float cameraOffsetY = Globals.RenderWindow.ViewportOffsetOnScreenpixels.Y;
                            float cameraDimX = Globals.RenderWindow.ViewportSizeOnScreenpixels.X;
                            float cameraDimY = Globals.RenderWindow.ViewportSizeOnScreenpixels.Y;

                            // Shrinks positions about the window centre by viewport size over
                            // viewport size plus both offsets. For example, a 1200-pixel viewport
                            // with a 40-pixel offset gives 1200 / 1280 = 0.9375, so raw x 1280 in
                            // a 1280-wide window becomes (1280 - 640) * 0.9375 + 640 = 1240.
                            // Math.Max keeps the divisor at 1 or more.
                            float multipleOriginal2DimX = cameraDimX / Math.Max(cameraDimX + cameraOffsetX * 2, 1);
                            float multipleOriginal2DimY = cameraDimY / Math.Max(cameraDimY + cameraOffsetY * 2, 1);

                            mousePosFinal = new Vector2D(tempMouseX, tempMouseY);
                            mousePosFinal -= halfWindowsDim;
                            mousePosFinal.X *= multipleOriginal2DimX;
                            mousePosFinal.Y *= multipleOriginal2DimY;

                            mousePosFinal += halfWindowsDim;

                            mouseState.Position = InputHelper.ClampToViewportF(new Vector2i((int)mousePosFinal.X, (int)mousePosFinal.Y));

                            if (MagnetHelper.Current != null)
                                MagnetHelper.Current.ResetCursorPosition();
                        }
                        this.framesSinceGainedMousePriority++;
                    }
                }

                // Runs even when the window is unfocused, so the deltas are always current. The
                // world position comes from the camera's mapping of the screen position.
                mouseState.PositionDelta = mouseState.Position - mouseStatePrev.Position;

                mouseState.WorldPosition = GraphicsManager.Camera.MouseToWorldPoint(mouseState.Position);
                mouseState.WorldPositionDelta = mouseState.WorldPosition - mouseStatePrev.WorldPosition;

                testMousePosition = mouseState.Position;
            }
        }
        public MouseState MouseState { get { return this.mouseState; } }

        #endregion

        #region Keyboard

        public KeyboardState KeyboardState { get { return this.keyboardState; } }

        #endregion

        #region Gamepad

        public GamepadInput GamepadStateCombined { get; private set; }

        public GamepadSettings GamepadSettings { get; set; }

        public GamepadRumbler GamepadRumbler { get; private set; }

        #endregion

        /// <summary>
        /// True means the physical mouse drives the cursor; false means a gamepad stick does.
        /// UpdateGamepad clears it whenever the selected stick is deflected, and UpdateMousePos
        /// sets it again on physical movement. The value is stored in a static field shared by all
        /// instances.
        /// </summary>
        public bool MousePriority
        {
            get { return _mousePriority; }
            set
            {
                _mousePriority = value;
            }
        }

        #endregion


        static bool _mousePriority;


        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        #region Private.

        private bool GetMouseIsDown(int[] bindings, int button, uint mouseButtonDownFlags)
        {
            // Converts a binding value to a MouseButton and tests the matching SDL mask bit; any
            // other button reports not pressed.
            MouseButton mbutton = (MouseButton)bindings[button];
            switch (mbutton)
            {
                default: return false;
                case MouseButton.Left: return (mouseButtonDownFlags & global::SDL2.SDL.SDL_BUTTON_LMASK) != 0;
                case MouseButton.Right: return (mouseButtonDownFlags & global::SDL2.SDL.SDL_BUTTON_RMASK) != 0;
                case MouseButton.Middle: return (mouseButtonDownFlags & global::SDL2.SDL.SDL_BUTTON_MMASK) != 0;
            }
        }

        /// <summary>
        /// Rebuilds every key slot from the bindings. A slot is bound either to a key's held flag
        /// or to a mouse button in SDL's mask. Unlike UpdateMouse, the previous state is saved
        /// before the new one is computed, so prevState below is last frame's result.
        /// </summary>
        private void UpdateKeyboard()
        {
            bool mouseIsDown = false;

            this.keyboardState.CopyTo(ref this.keyboardStatePrev);

            InputBindingConverter bindings = this.useDefaultBindings ? this.defaultBindings : ProfileManager.CurrentProfile.InputBindings;
            int[] keyKeyBindings = bindings.KeyKeyBindings;
            int[] keyMouseBindings = bindings.KeyMouseBindings;
            bool[] isKeyBindedToKey = bindings.isKeyBindedToKey;

            int mButtonMaskX, mButtonMaskY;
            uint mouseButtonDownFlags = global::SDL2.SDL.SDL_GetMouseState(out mButtonMaskX, out mButtonMaskY);

            for (int i = 0; i < this.keyCount; i++)
            {
                // A key slot bound to a mouse button falls through to the mouse mask; binding
                // values above 3 count as released, as in UpdateMouse.
                if (isKeyBindedToKey[i])
                {
                    int key = keyKeyBindings[i];
                    mouseIsDown = this.sdlKeysDown[key];
                }
                else
                {
                    int mkey = keyMouseBindings[i];
                    if (mkey > 3)
                        mouseIsDown = false;
                    else
                        mouseIsDown = GetMouseIsDown(keyMouseBindings, i, mouseButtonDownFlags);
                }

                KeyOrButtonState prevState = this.keyboardStatePrev.state[i];
                if (mouseIsDown)
                {
                    if (prevState == KeyOrButtonState.Up || prevState == KeyOrButtonState.JustUp)
                        keyboardState.state[i] = KeyOrButtonState.JustPressed;
                    else
                        keyboardState.state[i] = KeyOrButtonState.Pressed;
                }
                else
                {
                    if (prevState == KeyOrButtonState.Pressed || prevState == KeyOrButtonState.JustPressed)
                        keyboardState.state[i] = KeyOrButtonState.JustUp;
                    else
                        keyboardState.state[i] = KeyOrButtonState.Up;
                }
            }
        }

        /// <summary>
        /// Merges every connected pad into the keyboard and mouse slots through the gamepad
        /// bindings and builds GamepadStateCombined. It then moves the cursor with the selected
        /// stick, with D-pad overrides and magnet snapping. Finally it recomputes the position
        /// deltas and mousePosFinal.
        /// </summary>
        private void UpdateGamepad(float deltatime)
        {
            this.gamepads.Update(deltatime);
            // Menu bindings replace the normal gamepad bindings while
            // GamepadSettings.UseMenuBindings is set.
            KeyOrButton[] keyBindings = this.GamepadSettings.UseMenuBindings ? ProfileManager.CurrentProfile.GamepadBindings.MenuBindings : ProfileManager.CurrentProfile.GamepadBindings.Bindings;

            // While the cursor is outside the window, the pads are still polled, but the combined
            // state, the merged key states and the cursor keep their previous values.
            if (!Globals.RenderWindow.IsMouseInWindow) return;

            // The combined sticks and buttons are cleared and then rebuilt from the connected pads
            // in this frame's loop.
            this.GamepadStateCombined.StickLeft = new GamepadThumbstickState();
            this.GamepadStateCombined.StickRight = new GamepadThumbstickState();
            Array.Clear(this.GamepadStateCombined.buttonsStates, 0, this.GamepadStateCombined.ButtonCount);

            for (int i = 0; i < this.gamepads.GamepadCount; i++)
            {
                GamepadInput gamepad = this.gamepads.GetGamepad(i);
                if (gamepad.IsConnected)
                {
                    #region Key Bindings

                    for (int n = 0; n < keyBindings.Length; n++)
                    {
                        KeyOrButton keyBinding = keyBindings[n];
                        if (keyBinding.IsAssigned)
                        {
                            // The index of a binding entry identifies the gamepad button. The
                            // entry's Value is a key index or a mouse slot, depending on IsKey.
                            GamepadButton button = GamepadBindingConverter.GetbuttonForId(n);

                            // With DisableDPadBindings, the four lowest button values never reach
                            // the keyboard or mouse slots.
                            if (this.GamepadSettings.DisableDPadBindings && button.IsDPadButton())
                                continue;

                            KeyOrButtonState state = gamepad.GetButtonState(button);

                            // The pad's button phase is combined with the phase UpdateKeyboard or
                            // UpdateMouse already produced this frame, so a key and its bound pad
                            // button feed the same slot.
                            if (keyBinding.IsKey)
                            {
                                KeyOrButtonState combinedState = this.keyboardState.state[keyBinding.Value];
                                keyboardState.state[keyBinding.Value] = InputHelper.CombineKeyOrButtonStates(state, combinedState);

                            }
                            else
                            {
                                KeyOrButtonState combinedState = this.mouseState.state[keyBinding.Value];
                                mouseState.state[keyBinding.Value] = InputHelper.CombineKeyOrButtonStates(state, combinedState);
                            }
                        }
                    }

                    #endregion

                    #region Button List

                    // Each pad's button states are combined with what earlier pads contributed, so
                    // GamepadStateCombined reflects all connected pads.
                    for (int n = 0; n < gamepad.ButtonCount; n++)
                    {
                        GamepadButton button = (GamepadButton)((byte)n);
                        KeyOrButtonState prevState = this.GamepadStateCombined.buttonsStates[n];

                        //Reset .JustPressed or .JustRelease states
                        if (i == 0)
                        {
                            if (prevState == KeyOrButtonState.JustUp) this.GamepadStateCombined.buttonsStates[n] = KeyOrButtonState.Up;
                            else if (prevState == KeyOrButtonState.JustPressed) this.GamepadStateCombined.buttonsStates[n] = KeyOrButtonState.Pressed;
                        }

                        KeyOrButtonState state = gamepad.GetButtonState(button);
                        this.GamepadStateCombined.buttonsStates[n] = InputHelper.CombineKeyOrButtonStates(state, prevState);
                    }

                    #endregion

                    #region Left & Right Sticks

                    // Only a stick that just moved replaces the combined stick, so the last such
                    // pad in index order wins and others leave it zeroed.
                    if (gamepad.StickLeft.StickJustMoved)
                        this.GamepadStateCombined.StickLeft = gamepad.StickLeft;


                    if (gamepad.StickRight.StickJustMoved)
                        this.GamepadStateCombined.StickRight = gamepad.StickRight;

                    #endregion

                    #region Rumble

                    // Rumble is suppressed, by passing -1, when rumble control is off or a menu is
                    // open.
                    gamepad.SetRumble(this.controlRumble && !Globals.inMenu ? this.GamepadRumbler.OutputRumble : -1);

                    #endregion
                }
            }



            // The cursor uses the right stick unless the profile selects the right stick for
            // movement, in which case it uses the left.
            GamepadInput pc = this.GamepadStateCombined;

            //-- Thumbstick --

            Vector2D stick = !ProfileManager.CurrentProfile.Pad_UseRightThumbstickForMovement ? pc.StickRight.Position : pc.StickLeft.Position;

            //-- Dpad --

            if (this.GamepadSettings.UseDpadForMouse)
            {
                // Only the exact Pressed phase counts, and later checks overwrite earlier ones, so
                // Down beats Up, Right and Left when several are held.
                if (pc.GetButtonState(GamepadButton.DPadLeft) == KeyOrButtonState.Pressed)
                    stick = new Vector2D(-1, 0);

                if (pc.GetButtonState(GamepadButton.DPadRight) == KeyOrButtonState.Pressed)
                    stick = new Vector2D(1, 0);

                if (pc.GetButtonState(GamepadButton.DPadUp) == KeyOrButtonState.Pressed)
                    stick = new Vector2D(0, -1);

                if (pc.GetButtonState(GamepadButton.DPadDown) == KeyOrButtonState.Pressed)
                    stick = new Vector2D(0, 1);
            }

            //-- Mouse --

            float movementScale = ProfileManager.CurrentProfile.Pad_ThumbstickSensitivity * this.GamepadSettings.CursorSpeedMultiplier;

            // Scales movement against a 1920x1080 reference. A 1280x720 window with a scale of 1
            // gives about 0.667 on both axes.
            float multiplierX = (float)Globals.RenderWindow.Width / (float)1920 * movementScale;
            float multiplierY = (float)Globals.RenderWindow.Height / (float)1080 * movementScale;

            // Any stick deflection hands the cursor to the gamepad until physical mouse movement
            // takes it back.
            if (stick.Magnitude > 0)
                this.MousePriority = false;

            // mouseState.Position here is the position UpdateMousePos just computed this frame.
            Vector2D mPos = mouseState.Position;//previous mouse coodianets 


            //-- Magnet position correction --

            bool wasCorrected = false;
            // SnapToMagnet returns a HUD point, which is converted to viewport pixels.
            // CursorJustMoved is raised when the snapped magnet changes.
            Vector2D snapCorrectedCursorPos = new Vector2D();
            this.GamepadStateCombined.CursorJustMoved = false;
            if (MagnetHelper.Current != null)
            {
                Magnet last = MagnetHelper.Current.snappedMagnet;
                snapCorrectedCursorPos = MagnetHelper.Current.SnapToMagnet(mPos, stick, out wasCorrected);
                snapCorrectedCursorPos = GraphicsManager.Camera.HudPointToViewportPixelCoords(snapCorrectedCursorPos);
                if (MagnetHelper.Current.snappedMagnet != last)
                    this.GamepadStateCombined.CursorJustMoved = true;
            }



            // A magnet correction replaces stick movement only while the gamepad has priority;
            // otherwise the stick moves the cursor freely.
            if (wasCorrected && !this.MousePriority)
            {
                mPos = snapCorrectedCursorPos;
            }
            else
            {
                if (stick.Magnitude > 0) this.GamepadStateCombined.CursorJustMoved = true;
                // Raises the deflection to the fourth power through two squarings, giving fine
                // control near the centre. For example, 0.5 becomes 0.0625 and 1.0 stays 1.0.
                float strength = stick.Magnitude;
                strength *= strength;
                strength *= strength;

                // With deltatime 0.016 and movementScale 1, full deflection moves 1600 * 0.016 =
                // 25.6 pixels before axis scaling, and half deflection moves 1.6. movementScale
                // enters both here and in multiplierX and multiplierY, so speed grows with its
                // square.
                stick.Magnitude = strength * 1600f * deltatime * movementScale;

                stick.X *= multiplierX;
                stick.Y *= multiplierY;

                mPos += stick;
            }


            // The cursor is clamped to the viewport whichever branch set it.
            Vector2D tmpFinalPos = InputHelper.ClampToViewport(mPos);

            mouseState.Position.X = tmpFinalPos.X;
            mouseState.Position.Y = tmpFinalPos.Y;


            mouseState.PositionDelta = mouseState.Position - mouseStatePrev.Position;

            mouseState.WorldPosition = GraphicsManager.Camera.MouseToWorldPoint(mouseState.Position);
            mouseState.WorldPositionDelta = mouseState.WorldPosition - mouseStatePrev.WorldPosition;

            // Stores the final position relative to the window centre, so the Windows relative
            // path continues from where the gamepad left the cursor.
            mousePosFinal = mouseState.Position - new Vector2D(Globals.RenderWindow.Width / 2, Globals.RenderWindow.Height / 2);
        }

        /// <summary>
        /// Returns true if the given point in window coordinates is inside the window
        /// </summary>
        private bool IsPointInWindow(Vector2i pointInWindowCoordinates)
        {
            int width = Globals.RenderWindow.Width;
            int height = Globals.RenderWindow.Height;
            // The range is half-open: in a 1280-wide window x = 1279 is inside and x = 1280 is
            // not.
            return pointInWindowCoordinates.X >= 0 && pointInWindowCoordinates.X < width &&
                pointInWindowCoordinates.Y >= 0 && pointInWindowCoordinates.Y < height;
        }

        /// <summary>
        /// Called from mouse events. It marks the slot only when that slot is bound to a mouse
        /// button. UpdateMouse recomputes every slot from polling and mouseStatePrev, so this value
        /// lasts only until the next UpdateMouse.
        /// </summary>
        public void MouseDown(MouseButton button)
        {
            int bId = (int)button;
            InputBindingConverter bindings = this.useDefaultBindings ? this.defaultBindings : ProfileManager.CurrentProfile.InputBindings;
            if (bindings.isMouseButtonBindedToMouse[bId] == true) this.mouseState.state[bId] = KeyOrButtonState.JustPressed;
        }

        /// <summary>
        /// Mirror of MouseDown, marking the slot JustUp under the same binding condition and with
        /// the same lifetime.
        /// </summary>
        public void MouseUp(MouseButton button)
        {
            int bId = (int)button;
            InputBindingConverter bindings = this.useDefaultBindings ? this.defaultBindings : ProfileManager.CurrentProfile.InputBindings;
            if (bindings.isMouseButtonBindedToMouse[bId] == true) this.mouseState.state[bId] = KeyOrButtonState.JustUp;
        }

        /// <summary>
        /// Steps add up until the next UpdateMouse, so several scroll events in one frame sum into
        /// a single WheelDelta.
        /// </summary>
        public void MouseScroll(int direction)
        {
            this.wheel += direction;
        }

        /// <summary>
        /// The flag stays set until KeyUp. The polling loops read it through the bindings, and the
        /// frame-to-frame comparison turns it into JustPressed and Pressed phases.
        /// </summary>
        public void KeyDown(Key key)
        {
            this.sdlKeysDown[(int)key] = true;
        }
        public void KeyUp(Key key)
        {
            this.sdlKeysDown[(int)key] = false;
        }

        #endregion
    }
}
