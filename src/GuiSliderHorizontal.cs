using System;
using AdvanceMath;
namespace TE
{
    /// <summary>
    ///         Horizontal slider with a name on the left, value number on the right and a movable logic part in between.
    /// </summary>
    public class GuiSliderHorizontal : GuiWidget
    {
        /// <summary>
        ///                 How fast the fading of labels when they are selected.
        /// </summary>
        private				float			colorLerpUpChangeSpeed = 6.0f;
        /// <summary>
        ///                 How fast the fading of labels when they are deselected.
        /// </summary>
        private				float			colorLerpDownChangeSpeed = 1.0f;

        /// <summary>
        ///                 Maximum value of scaling.
        /// </summary>
        private				float			scaleLerpMax = 1.01f;

        /// <summary>
        ///         Contains which buttons where pressed last update.
        /// </summary>
        private				MouseState 		mouse;
        private				KeyboardState	keyboard;

        /// <summary>
        ///         Name of the slider on the left.
        /// </summary>
        private				string			text;
        /// <summary>
        ///         Name of the slider when it's selected.
        /// </summary>
        private				string	textSelected;

        private readonly    GuiStyle  style = GuiManager.CurrentGuiStyle;

        /// <summary>
        ///         Names which value at index equally corrensponds to.
        /// </summary>
        private         	string[]		valueNames;
        private         	int				valueNameNum;
        /// <summary>
        ///         Number of character in text. (Currently no prosess to change this so does nothing.)
        /// </summary>
        private         	int				charNum;
        /// <summary>
        ///         Number of highlighted character in text. (Currently no prosess to change this so does nothing.)
        /// </summary>
        private         	int				highlightCharNum;
        /// <summary>
        ///         Mouse highlighting level.
        /// </summary>
        private         	float			highlightLerp;
        /// <summary>
        ///         Movable part highlighting level. Normal part is highlighted always when mouse is on top of something.
        /// </summary>
        private         	float			highlightLerpMovablePart;
        /// <summary>
        ///         How much the slider has been scaled.
        /// </summary>
        private         	float			lerpedScale;
        /// <summary>
        ///         Current text color
        /// </summary>
        private         	ColorF			lerpedColorText;
        /// <summary>
        ///         Current value text color
        /// </summary>
        private         	ColorF			lerpedColorValueText;
        /// <summary>
        ///         Current background plate color.
        /// </summary>
        private         	ColorF			lerpedColorBg;
        /// <summary>
        ///         Current movable part color.
        /// </summary>
        private         	ColorF			lerpedColorMovablePart;
        /// <summary>
        ///         Is mouse hovering above some part of slider.
        /// </summary>
        private         	bool			isSelected;
        /// <summary>
        ///         Basic height of the slider. (Static)
        /// </summary>
        private static     	float			height = 12f;
        /// <summary>
        ///         Current width of the slider.
        /// </summary>
        private readonly    float			width;

        private Vector2D sliderSize = new Vector2D(30, 30);

        /// <summary>
        ///         Movable part bounding box.
        /// </summary>
        private             OBRect2D		sliderBB;
        /// <summary>
        ///         X position of current draw spot.
        /// </summary>
        private             float			sliderDrawPosX;
        /// <summary>
        ///         Is the movable part being moved.
        /// </summary>
        private             bool			isSliderMoved;
        /// <summary>
        ///         Minimum some value can be.
        /// </summary>
        private             int				min;
        /// <summary>
        ///         Maximum some value can be.
        /// </summary>
        private             int				max;
        /// <summary>
        ///         Value which has been normalized to correspond range between 0..1
        /// </summary>
        private             float			normalizedValue;
        /// <summary>
        ///         Non-normalized value.
        /// </summary>
        private             int				value;

        /// <summary>
        ///         If value starts from something else than zero than this will be that addition.
        /// </summary>
        private             int				valueNameAddition;

        /// <summary>
        ///         Pitch of hover audio effect.
        /// </summary>
        public              float			audioPitch;
        private             float			gamepadAccel;
        private             float			gamepadAccelPrev;
        private             float			gamepadShift;
        private             float			gamepadAccelTime;

        #region Onchange event
        /// <summary>
        ///         Value change event invoker.
        /// </summary>
        public event GuiSliderValueChangeDelegate OnValueChanged
        {
            add
            {
                GuiSliderValueChangeDelegate eventLocal;
                GuiSliderValueChangeDelegate eventLocalPrev;
                do
                {
                    eventLocalPrev = eq;
                    eventLocal = (GuiSliderValueChangeDelegate)Delegate.Combine(eventLocalPrev, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref eq, eventLocal, eventLocalPrev) != eventLocalPrev);
            }
            remove
            {
                GuiSliderValueChangeDelegate eventLocal;
                GuiSliderValueChangeDelegate eventLocalPrev;
                do
                {
                    eventLocalPrev = eq;
                    eventLocal = (GuiSliderValueChangeDelegate)Delegate.Remove(eventLocalPrev, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref eq, eventLocal, eventLocalPrev) != eventLocalPrev);
            }
        }
        private GuiSliderValueChangeDelegate eq;
        /// <summary>
        ///         Executes OnValueChanged if it has been set.
        /// </summary>
        private void OnValueChange()
        {
            if (eq != null)
                eq(this);
        }
        #endregion

        public float NormalizedValue
        {
            get
            {
                return normalizedValue;
            }
        }

        public int AbsoluteValue
        {
            set
            {
                this.value = value;
                OnValueChange();
            }
            get
            {
                return value;
            }
        }

        public int Value
        {
            set
            {
                value = Matf.ClampToRange(value, min, max);
                if (value != this.value)
                {
                    this.value = value;
                    TimeValueHasNotBeenChanged = 0;
                    OnValueChange();
                }
            }
            get
            {
                return value;
            }
        }

        public float TimeValueHasNotBeenChanged
        {
            get;
            private set;
        }

        /// <summary>
        ///         Changed mouse position into something that resembles some percentage between 0 and 100%.
        /// </summary>
        /// <param name="mousePosition">Current position of mouse.</param>
        /// <returns>Value that is needed to move slider to mouse.</returns>
        private float CalculateNormalizedValue(Vector3D mousePosition)
        {
            float bbo = 11.0f;

            mousePosition -= Position;
            mousePosition.X = mousePosition.X - bbo;

            return Matf.ClampToZeroOneRange(mousePosition.X / (width - 2 * bbo));
        }

        /// <summary>
        ///         Changes normalized (0..100%) value into real value of range min..max.
        /// </summary>
        /// <param name="normalizedValue">Normalized value which will be used for calculation.</param>
        /// <returns>Non-normalized value that is needed move slider slider to mouse.</returns>
        private int CalculateFinalValue(float normalizedValue)
        {
            return (int)Math.Round(min + (max - min) * normalizedValue);
        }

        /// <summary>
        ///         Calculates movable asrt x position on screen.
        /// </summary>
        /// <param name="finalValue">Unnormalized value</param>
        /// <returns>X position of slider in range where theres: left edge -> value = min, right edge -> value = max.</returns>
        private float CalculateSliderXPosition(int finalValue)
        {
            float bbo = 11.0f;

            return Position.X + bbo + (((width - 2 * bbo) / (max - min)) * (value - min));
        }

        /// <summary>
        ///         Calculates where slider should be.
        /// </summary>
        /// <returns>Y position in screen.</returns>
        private float CalculateSliderYPosition()
        {
            return Position.Y + 16.0f - ((32.0f - height) * 0.5f);
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
        }

        public GuiSliderHorizontal(
            string text, 
            int min,
            int max,
            Object valueNames, 
            Vector3D position, 
            float width, 
            GuiWidget parent, 
            float audioPitch
            )
            : base( new Vector3D( position.X, position.Y + (32.0f - height) * 0.5f, position.Z ), new Vector2D( width, height ), parent )				// Remember changing position slightly for snapping things in gui to right position.
        {
            Log.Write( min >= max, "Gui slider max value must be greater than min value.", DebugLevel.Error );

            this.min = min;
            this.max = max;
            this.value = min;
            this.text = text;
            if( valueNames != null )
            {
                if( valueNames.GetType() == typeof(string[]) )
                {
                    this.valueNames = (string[])valueNames;
                
                    if( this.valueNames.Length != max - min + 1 )
                    {
                        Log.Write( min >= max, "Gui slider valueNames length doesn't fit the number of different values.", DebugLevel.Error );
                    }
                }
                else if( valueNames.GetType() == typeof(int) )
                {
                    this.valueNameAddition = (int)valueNames;
                }
            }

            this.width = width;
            this.audioPitch = audioPitch;

            mouse = InputManager.GetMenuInput().MouseState;
            keyboard = InputManager.GetMenuInput().KeyboardState;

            sliderBB = new OBRect2D(
                CalculateSliderXPosition( value ),  // Slider x
                CalculateSliderYPosition(),         // Slider y
                sliderSize.X, 					    // Width of bb
                sliderSize.Y, 					    // Height of bb
                sliderSize.X * 0.5f, 			    // Scaling center x in wuv space
                sliderSize.Y * 0.5f, 			    // Scaling center y in wuv space
                ZPosition - 0.5f,      			    // Z depth
                0.0f                   			    // Rotation in world xy
            );

            base.Update(0, 0);
            this.sliderDrawPosX = CalculateSliderXPosition(value);

            IsWidgetEnabled = true;

            CanSnapLeftAndRight = false;
        }

        public override void Update( float deltaTime, float realDeltaTime )
        {
            if( IsWidgetEnabled == false )
            {
                base.Update( deltaTime, realDeltaTime );
                return;
            }

            // Mouse position
            Vector3D mousePosition = GraphicsManager.Camera.MouseToWorldPoint( mouse.Position, ZPosition ).ToVector3D( ZPosition );

            TimeValueHasNotBeenChanged += realDeltaTime;
            if( BoundingShape.CollidesWith( mousePosition ) == true )
            {
                // Focus tasks
                if( TryGetFocus() == true )
                {
                    // Selection sound effect
                    if( isSelected == false && isSliderMoved == false )
                    {
                        ISoundPlayer sp = SoundManager.PlaySound( style.sndHover );
                        sp.PlaybackSpeed = audioPitch;
                        isSelected       = true;
                    }

                    highlightLerp += colorLerpUpChangeSpeed * realDeltaTime;
                }
            }
            else
            {
                ReleaseFocusIfNeeded();
                isSelected = false;
                highlightLerp -= colorLerpDownChangeSpeed * realDeltaTime;
            }
            #region GAmepad
            float gamepadHExtreme = 5.0f;
            float gamepadTimePrepare = 0.10f;
            float gamepadAccelChange = 20.0f;
            float gamepadMaxShift = 50f;

            bool isAPressed  = false;
            bool isAPressStarted = false;
            bool isAReleased = false;
            if( InputManager.GetMenuInput().GamepadStateCombined != null )
            {
                isAPressed  = InputManager.GetMenuInput().GamepadStateCombined.GetButtonState( GamepadButton.A ) == KeyOrButtonState.Pressed;
                isAPressStarted = InputManager.GetMenuInput().GamepadStateCombined.GetButtonState( GamepadButton.A ) == KeyOrButtonState.JustPressed;
                isAReleased = InputManager.GetMenuInput().GamepadStateCombined.GetButtonState( GamepadButton.A ) == KeyOrButtonState.JustUp;
            }
            bool isLeftMouse = ( mouse.IsDown( MouseButton.Left ) == true && isAPressed == false );

            if( sliderBB.CollidesWith( mousePosition ) == true && TryGetFocus() == true )
            {
                highlightLerpMovablePart += colorLerpUpChangeSpeed * realDeltaTime;

                if( mouse.IsJustPressed( MouseButton.Left ) == true && isAPressStarted == false && gamepadAccel == 0 )
                {
                    isSliderMoved = true;
                }

                // Turbo
                if( GamepadInputManager.IsAnyGamepadConnected == true )
                {
                    GamepadInput input = InputManager.GetMenuInput().GamepadStateCombined;

                    // Force stop
                    if( input.StickLeft.Position.MagnitudeSq != 0.0f || input.StickRight.Position.MagnitudeSq != 0.0f )
                    {
                        isSliderMoved = false;
                    }

                    if( isSliderMoved == false )
                    {
                        if( input.StickLeft.Position.X > 0.5f || input.StickRight.Position.X > 0.5f )
                        {
                            // Crossing zero line, if it happened nullify accumulation.
                            if( gamepadAccel < 0 )
                            {
                                gamepadAccel     = 0;
                                gamepadAccelTime = 0;
                            }

                            if( gamepadAccelPrev <= 0 && gamepadAccelTime == 0 )
                            {
                                Value += 1;
                            }

                            gamepadAccelTime += realDeltaTime;
                            if( gamepadAccelTime > gamepadTimePrepare )
                            {
                                gamepadAccel += realDeltaTime * gamepadHExtreme;
                            }
                        }
                        else if( input.StickLeft.Position.X < -0.5f || input.StickRight.Position.X < -0.5f )
                        {
                            // Crossing zero line, if it happened nullify accumulation.
                            if( gamepadAccel > 0 )
                            {
                                gamepadAccel     = 0;
                                gamepadAccelTime = 0;
                            }

                            if( gamepadAccelPrev >= 0 && gamepadAccelTime == 0 )
                            {
                                Value -= 1;
                            }

                            gamepadAccelTime += realDeltaTime;
                            if( gamepadAccelTime > gamepadTimePrepare )
                            {
                                gamepadAccel -= realDeltaTime * gamepadHExtreme;
                            }
                        }
                        else
                        {
                            gamepadAccel = 0;
                            gamepadAccelTime = 0;
                        }

                        gamepadShift += gamepadAccelChange * gamepadAccel * realDeltaTime;
                        float finalShift = System.Math.Min( gamepadMaxShift, Math.Abs( gamepadShift ) );
                        if( finalShift > 0 )
                        {
                            int valueChange = (int)Math.Floor( finalShift );
                            int signOf = Math.Sign( gamepadShift );

                            Value       += signOf * valueChange;
                            gamepadShift = signOf * ( finalShift - valueChange );
                        }
                    }

                    gamepadAccelPrev = gamepadAccel;
                }
            }
            #endregion
            if( isSliderMoved == true )
            {
                if( isLeftMouse == true && gamepadAccel == 0 )
                {
                    // Non-interpolated in general class.
                    normalizedValue = CalculateNormalizedValue( mousePosition );
                    Value           = CalculateFinalValue( normalizedValue );
                }
                if( mouse.IsJustReleased( MouseButton.Left ) == true )
                {
                    ReleaseFocusIfNeeded();

                    if( isAReleased == false )
                    {
                        // Non-interpolated in general class.
                        normalizedValue = CalculateNormalizedValue( mousePosition );
                        Value           = CalculateFinalValue( normalizedValue );
                    }

                    isSliderMoved = false;
                }

                highlightLerpMovablePart += colorLerpUpChangeSpeed * realDeltaTime;
            }
            else
            {
                if( isSelected == true )
                {
                    if( mouse.IsJustPressed( MouseButton.Left ) == true && isAPressStarted == false && gamepadAccel == 0 )
                    {
                        normalizedValue = CalculateNormalizedValue( mousePosition );
                        Value           = CalculateFinalValue( normalizedValue );
                    }
                }
                else
                {
                    isSliderMoved = false;
                }

                highlightLerpMovablePart -= colorLerpDownChangeSpeed * realDeltaTime;
            }

            sliderBB.XPos = CalculateSliderXPosition( value );
            sliderBB.YPos = CalculateSliderYPosition();

            sliderDrawPosX = Matf.InterpolateTowardsValue( sliderDrawPosX, sliderBB.XPos, realDeltaTime, 20.0f );
            
            highlightLerp           = Matf.ClampToZeroOneRange( highlightLerp );
            highlightLerpMovablePart= Matf.ClampToZeroOneRange( highlightLerpMovablePart );

            lerpedScale		 = Matf.CosineInterpolate( 1.0f, scaleLerpMax, Math.Max( highlightLerp, highlightLerpMovablePart ) );
            lerpedColorText  = Matf.LinearInterpolate( style.buttonTextColor, style.buttonTextColorFocused, Math.Max( highlightLerp, highlightLerpMovablePart ) );
            lerpedColorValueText = Matf.LinearInterpolate( ColorF.Transparent, style.sliderValueTextColorFocused, Math.Max( highlightLerp, highlightLerpMovablePart ) );
            lerpedColorBg    = Matf.LinearInterpolate( style.sliderColor, style.sliderColorFocused, highlightLerp );
            lerpedColorMovablePart = Matf.LinearInterpolate( style.sliderMovablePartColor, style.sliderMovablePartColorFocused, highlightLerpMovablePart );

            valueNameNum   = value - min;

            base.Update( deltaTime, realDeltaTime );
        }

        public override void Draw()
        {
            style.buttonTextStyle.SetCorrection( true );

            GraphicsManager.Core.DrawQuad3D(
                boundingBox.UpperLeftCorner.ToVector3D( sliderBB.ZPos ),
                boundingBox.UpperRightCorner.ToVector3D( sliderBB.ZPos ),
                boundingBox.LowerRightCorner.ToVector3D( sliderBB.ZPos ),
                boundingBox.LowerLeftCorner.ToVector3D( sliderBB.ZPos ),
                lerpedColorBg
            );

            style.sliderMovablePartTexture.Draw(
                sliderDrawPosX, sliderBB.YPos, sliderBB.ZPos, 0.0f,
                lerpedScale * 0.5f, lerpedScale * 0.5f,
                lerpedColorMovablePart, BlendingMode.Default );

            style.buttonTextStyle.DrawString(
                text, XPosition - 32, YPosition - ( 32.0f - height ) * 0.5f - 6.0f, ZPosition,
                lerpedColorText, lerpedScale, 1.0f, 0.0f, TextAlignment.Right, BlendingMode.Additive
            );

            String valueStr;
            if( valueNames != null )
            {
                valueStr = valueNames[valueNameNum];
            }
            else
            {
                valueStr = (value + valueNameAddition).ToStringInvariant();
            }

            style.buttonTextStyle.DrawString(
                valueStr, XPosition + width * 0.5f, YPosition - ( 32.0f - height ) * 0.5f - 4.0f, ZPosition,
                lerpedColorValueText, lerpedScale * 0.75f, 0.75f, 0, TextAlignment.Center, BlendingMode.Additive
            );
        }

        public override Vector3D GetMagnetSnapPosition()
        {
            return new Vector3D( this.sliderBB.XPos, this.sliderBB.YPos, 0 );
        }
    }
}
