/*
 * A one-line text input widget that treats mouse hover as selection, edits its string from
 * keyboard keys with hold-to-repeat timing, and opens the Steam gamepad text dialog when gamepad A
 * is pressed. Update projects the mouse into world space to decide selection, applies at most one
 * caret move and one edit per frame, then eases a highlight factor that drives scale and colors.
 * Draw uses that eased state and the caret position to render the panel, the text with a "|"
 * caret, and the title. Every write to Text goes through the sanitizing setter, which also raises
 * OnValueChanged.
 */
using System.Collections.Generic;
using AdvanceMath;
using AdvanceMath.Geometry2D;
using System;

namespace TE
{
    public class GuiTextfield : GuiWidget
    {
        /// <summary>
        /// The style object is read once at construction, so assigning a different style to
        /// GuiManager.CurrentGuiStyle later does not reach this widget.
        /// </summary>
        private GuiStyle style = GuiManager.CurrentGuiStyle;

        /// <summary>
        /// Fixed height, passed with the given width to the base constructor as the widget size.
        /// </summary>
        static readonly float height = 30f;

        string title;
        int charNum;
        int highlightCharNum;

        /// <summary>
        /// Highlight rates per second of real time. Rising at 6, the highlight reaches full in
        /// about 0.17 s; falling at 1, it fades over 1 s.
        /// </summary>
        float colorLerpUpChangeSpeed = 6f;
        float colorLerpDownChangeSpeed = 1f;

        /// <summary>
        /// Scale at full highlight, so the text grows by at most 1 percent.
        /// </summary>
        float scaleLerpMax = 1.01f;
        float highlightLerp;
        float highlightLerpMovablePart;
        float lerpedScale;

        ColorF lerpedColorText;
        ColorF lerpedColorBg;
        ColorF lerpedColorMovablePart;

        MouseState mouse;
        KeyboardState keyboard;

        bool isSelected;

        /// <summary>
        /// Seconds that must pass, counted only while selected, before gamepad A can open the
        /// dialog again. It is set to 1 on opening and 0.5 when the dialog returns.
        /// </summary>
        float daisyWheelClosedTimer;

        /// <summary>
        /// Keys that are never turned into typed characters; caret movement and removal keys are
        /// handled separately in Update. Every Key value not listed here goes into acceptedKeys.
        /// </summary>
        List<Key> ignoredKeys = new List<Key>() { Key.AltLeft, Key.AltRight, Key.BackSlash, Key.BackSpace, Key.BracketLeft, Key.BracketRight, Key.CapsLock, Key.Clear, Key.ControlLeft, Key.ControlRight, Key.Delete, Key.Down, Key.End, Key.Enter, Key.Escape, Key.F1, Key.F10, Key.F11, Key.F12, Key.F13, Key.F14, Key.F15, Key.F16, Key.F17, Key.F18, Key.F19, Key.F2, Key.F20, Key.F21, Key.F22, Key.F23, Key.F24, Key.F25, Key.F26, Key.F27, Key.F28, Key.F29, Key.F3, Key.F30, Key.F31, Key.F32, Key.F33, Key.F34, Key.F35, Key.F4, Key.F5, Key.F6, Key.F7, Key.F8, Key.F9, Key.Home, Key.Insert, Key.Numpad0, Key.Numpad1, Key.Numpad2, Key.Numpad3, Key.Numpad4, Key.Numpad5, Key.Numpad6, Key.Numpad7, Key.Numpad8, Key.Numpad9, Key.NumpadDecimal,Key.NumpadDivide, Key.NumpadEnter, Key.NumpadMinus, Key.NumpadMultiply, Key.NumpadPlus, Key.LastKey, Key.Left, Key.Menu, Key.Minus, Key.NumLock, Key.PageDown, Key.PageUp, Key.Pause, Key.Period, Key.Plus, Key.PrintScreen, Key.Quote, Key.Right, Key.ScrollLock, Key.Semicolon, Key.ShiftLeft, Key.ShiftRight, Key.Slash, Key.Sleep, Key.Space, Key.Tab, Key.Tilde, Key.Unknown, Key.Up, Key.WinLeft, Key.WinRight };
        List<Key> acceptedKeys = new List<Key>();

        /// <summary>
        /// Repeat timing in seconds. timeEditIntervalLast holds the gap before the last edit and
        /// starts at 1, above the threshold, so the first repeat uses timeEditInterval.
        /// </summary>
        float timeEditInterval = 0.22f;
        float timeEditIntervalSwitchToFastThreshold = 0.26f;
        float timeEditIntervalFast = 0.22f;
        float timeEditIntervalLast = 1f;
        Key keyRemove = Key.BackSpace;
        Key keyDelete = Key.Delete;
        Key keyLeft = Key.Left;
        Key keyRight = Key.Right;
        Key keyToUpperCase1 = Key.ShiftLeft;
        Key keyToUpperCase2 = Key.ShiftRight;

        readonly float width;
        /// <summary>
        /// Caret index into Text, from 0 to Text.Length. Typed characters are inserted before it,
        /// and backspace removes the character before it.
        /// </summary>
        int editPosition;
        int maxLength;
        float timeSinceLastEdit;
        float audioPitch;

        TextfieldValueChangeDelegate em;

        /// <summary>
        /// audioPitch sets the playback speed of the selection sound. maxLength limits keyboard
        /// typing and is passed as the length limit to the Steam dialog.
        /// </summary>
        public GuiTextfield(string title, Vector3D position, float width, int maxLength, GuiWidget parent, float audioPitch)
            : base(position, new Vector2D(width, height), parent)
        {
            this.title = title;
            this.width = width;
            this.audioPitch = audioPitch;

            mouse = InputManager.GetMenuInput().MouseState;
            keyboard = InputManager.GetMenuInput().KeyboardState;

            this.maxLength = maxLength;

            // Accepted keys are built once from every Key enum value minus the ignored ones. The
            // typing loop scans this list in that order and uses the first key that fires.
            foreach (Key key in EnumHelper.GetEnumValues(typeof(Key)))
            {
                if (!ignoredKeys.Contains(key))
                {
                    acceptedKeys.Add(key);
                }
            }

            IsWidgetEnabled = true;        
        }

        private string _textValue = "";
        public string Text
        {
            get
            {
                return _textValue;
            }
            set
            {
                // The value passes through PathSanitizer.SanitizeFilename with '_' before it is
                // stored. OnValueChange runs on every assignment, including each keystroke edit
                // and the Steam dialog result, even when the text is unchanged.
                _textValue = PathSanitizer.SanitizeFilename(value, '_');
                OnValueChange();
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
        }

        public bool IsSteamDaisyWheelVisible { get; private set; }

        private void OnValueChange()
        {
            if (em != null)
            {
                em(this);
            }
        }

        /// <summary>
        /// Show the "Steam daisy wheel" where the player can type a text in a convenient manner.
        /// </summary>
        private void ShowSteamDaisyWheel()
        {
            // Blocks another A press for 1 s, then opens the dialog after a 0.1 s delay.
            // IsSteamDaisyWheelVisible takes the return value of OpenGamepadInputDialog.
            daisyWheelClosedTimer = 1.0f;

            SceneManager.CurrentScene.DelayManager.Create(0.1f, false, false, (Delay d) =>
                {
                    IsSteamDaisyWheelVisible = SteamManagedWrapper.Steam.OpenGamepadInputDialog(TranslationManager.Get("name"), (uint)maxLength, OnSteamDaisyWheelTextReturned);
                });
        }

        private void OnSteamDaisyWheelTextReturned(string text)
        {
            // A null result keeps the current text. Either way, the caret moves to the end and A
            // presses are blocked for another 0.5 s.
            if (text != null)
            {
                Text = text;
            }
            IsSteamDaisyWheelVisible = false;
            daisyWheelClosedTimer = 0.5f;
            editPosition = Text.Length;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (IsWidgetEnabled)
            {
                // Selection follows hover: the mouse is projected into world space at this
                // widget's depth and tested against its bounding shape.
                Vector3D m = GraphicsManager.Camera.MouseToWorldPoint(mouse.Position, ZPosition).ToVector3D(ZPosition);
                if (BoundingShape.CollidesWith(m))
                {
                    // The select sound plays only on the transition into selection, not on every
                    // frame while hovered.
                    if (TryGetFocus())
                    {
                        if (!isSelected)
                        {
                            //sound
                            ISoundPlayer soundPlayer = SoundManager.PlaySound(style.sndSelect);
                            soundPlayer.PlaybackSpeed = audioPitch;
                            isSelected = true;
                        }
                    }
                }
                else
                {
                    // Leaving the area drops both focus and selection, so editing stops as soon as
                    // the pointer moves off.
                    ReleaseFocusIfNeeded();

                    isSelected = false;
                }

                //editting
                if (isSelected)
                {
                    timeSinceLastEdit += realDeltaTime;

                    float timeForNextEdit;

                    // If the previous edit came quickly (a gap under 0.26 s), the fast interval
                    // applies. With the values as set, both branches give 0.22 s.
                    if (timeEditIntervalLast < timeEditIntervalSwitchToFastThreshold)
                    {
                        timeForNextEdit = timeEditIntervalFast;
                    }
                    else
                    {
                        timeForNextEdit = timeEditInterval;
                    }

                    //movement
                    if (timeSinceLastEdit > timeForNextEdit)
                    {
                        // The caret moves only once the timer exceeds the interval, so holding
                        // left or right repeats about every 0.22 s. At either end of the text, the
                        // timer is not reset.
                        if (keyboard.IsDown(keyLeft))
                        {
                            if (editPosition > 0)
                            {
                                editPosition--;
                                timeEditIntervalLast = timeSinceLastEdit;
                                timeSinceLastEdit = 0;
                            }
                        }
                        else if (keyboard.IsDown(keyRight))
                        {
                            if (editPosition < Text.Length)
                            {
                                editPosition++;
                                timeEditIntervalLast = timeSinceLastEdit;
                                timeSinceLastEdit = 0;
                            }
                        }
                    }

                    //editing
                    if ((keyboard.IsDown(keyRemove) && timeSinceLastEdit > timeEditInterval) || keyboard.IsJustPressed(keyRemove))
                    {
                        if (editPosition > 0 && Text.Length > 0)
                        {
                            editPosition--;
                            Text = Text.Remove(editPosition, 1);
                            timeEditIntervalLast = timeSinceLastEdit;
                            timeSinceLastEdit = 0;
                        }
                    }
                    else if ((keyboard.IsDown(keyDelete) && timeSinceLastEdit > timeEditInterval) || keyboard.IsJustPressed(keyDelete))
                    {
                        // Delete removes the character after the caret and leaves the caret in
                        // place.
                        if (editPosition < Text.Length && Text.Length > 0)
                        {
                            Text = Text.Remove(editPosition, 1);
                            timeEditIntervalLast = timeSinceLastEdit;
                            timeSinceLastEdit = 0;
                        }
                    }
                    else if (Text.Length < maxLength)
                    {
                        // Typing is refused once Text reaches maxLength. The loop stops at the
                        // first accepted key that fires, so at most one character is added per
                        // frame.
                        int count = acceptedKeys.Count;

                        for (int i = 0; i < count; i++)
                        {
                            if ((keyboard.IsDown(acceptedKeys[i]) && timeSinceLastEdit > timeEditInterval) || keyboard.IsJustPressed(acceptedKeys[i]))
                            {
                                string newChar = InputManager.ConvertInputToStringAlwaysKeyboard(acceptedKeys[i]);

                                //remove all (remaining) chars after the first
                                if (newChar.Length > 1)
                                {
                                    // Only the first character of the converted input is kept.
                                    newChar = newChar.Remove(1, newChar.Length - 1);
                                }

                                //to lower case
                                if (!keyboard.IsDown(keyToUpperCase1) && !keyboard.IsDown(keyToUpperCase2))
                                {
                                    // Without either shift key held, the character is lowercased;
                                    // with shift held, it stays as returned.
                                    newChar = newChar.ToLowerInvariant();
                                }

                                //add char
                                Text = Text.Insert(editPosition, newChar);
                                editPosition++;

                                timeEditIntervalLast = timeSinceLastEdit;
                                timeSinceLastEdit = 0;

                                break;
                            }
                        }
                    }

                    // Counts down only while the field is selected, so time spent unselected does
                    // not shorten the block.
                    daisyWheelClosedTimer -= realDeltaTime;

                    if (GamepadInputManager.IsAnyGamepadConnected && daisyWheelClosedTimer <= 0)
                    {
                        if (InputManager.GetMenuInput().GamepadStateCombined.GetButtonState(GamepadButton.A) == KeyOrButtonState.JustPressed)
                        {
                            ShowSteamDaisyWheel();
                        }
                    }
                }

                if (isSelected)
                {
                    // The highlight rises while selected and falls otherwise, then is clamped to
                    // 0..1 before it drives scale and colors.
                    highlightLerp += colorLerpUpChangeSpeed * realDeltaTime;
                }
                else
                {
                    highlightLerp -= colorLerpDownChangeSpeed * realDeltaTime;
                }

                //caps highlightLerp
                highlightLerp = Matf.ClampToZeroOneRange(highlightLerp);

                //cap highlightLerpMovablePart
                highlightLerpMovablePart = Matf.ClampToZeroOneRange(highlightLerpMovablePart);

                //calculate scale 
                lerpedScale = Matf.LinearInterpolate(1f, scaleLerpMax, highlightLerp);

                //calculate colors
                lerpedColorText = Matf.LinearInterpolate(style.buttonTextColor, style.buttonTextColorFocused, Math.Max(highlightLerp, highlightLerpMovablePart));

                //panelColor
                lerpedColorBg = Matf.LinearInterpolate(style.sliderColor, style.sliderColorFocused, highlightLerp);
                // Text color follows the larger of the two highlight factors, while the background
                // and movable part each follow their own factor.
                lerpedColorMovablePart = Matf.LinearInterpolate(style.sliderMovablePartColor, style.sliderMovablePartColorFocused, highlightLerpMovablePart);
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            style.paragraphTextStyle.SetCorrection(true);
            style.buttonTextStyle.SetCorrection(true);

            //panel
            GraphicsManager.Core.DrawQuad3D(
                                    boundingBox.UpperLeftCorner.ToVector3D(BoundingShape.ZPos),
                                    boundingBox.UpperRightCorner.ToVector3D(BoundingShape.ZPos),
                                    boundingBox.LowerRightCorner.ToVector3D(BoundingShape.ZPos),
                                    boundingBox.LowerLeftCorner.ToVector3D(BoundingShape.ZPos),
                                    lerpedColorBg);

            string inputText;
            if (isSelected)
            {
                // The caret is shown as "|" inserted at editPosition, only while selected.
                inputText = Text.Insert(editPosition, "|");
            }
            else
            {
                inputText = Text;
            }

            // The input text starts 5 units right of the widget's X. The title is right-aligned 32
            // units to its left, so it sits beside the field.
            style.paragraphTextStyle.DrawString(inputText, XPosition + 5, YPosition - 2, ZPosition, lerpedColorText, lerpedScale, 1f, 0f, TextAlignment.Left, BlendingMode.Additive);

            //title
            style.buttonTextStyle.DrawString(title, XPosition - 32, YPosition - 8, ZPosition, lerpedColorText, lerpedScale, 1f, 0f, TextAlignment.Right, BlendingMode.Additive);
        }

        public event TextfieldValueChangeDelegate OnValueChanged
        {
            // Lock-free subscribe: read em, build the combined delegate, and swap it in only if em
            // still holds the value read. If another thread changed it meanwhile, retry with the
            // new value so no handler is lost.
            add
            {
                TextfieldValueChangeDelegate stateMachineChangeDelegate, temp;
                stateMachineChangeDelegate = em;
                do
                {
                    temp = stateMachineChangeDelegate;
                    stateMachineChangeDelegate = System.Threading.Interlocked.CompareExchange<TextfieldValueChangeDelegate>(ref em, (TextfieldValueChangeDelegate)System.Delegate.Combine(temp, value), temp);
                }
                while (stateMachineChangeDelegate != temp);
            }
            // The same retry loop handles removal, using Delegate.Remove on the value last read.
            remove
            {
                TextfieldValueChangeDelegate stateMachineChangeDelegate, temp;
                stateMachineChangeDelegate = em;
                do
                {
                    temp = stateMachineChangeDelegate;
                    stateMachineChangeDelegate = System.Threading.Interlocked.CompareExchange<TextfieldValueChangeDelegate>(ref em, (TextfieldValueChangeDelegate)System.Delegate.Remove(temp, value), temp);
                }
                while (stateMachineChangeDelegate != temp);
            }
        }
    }
}
