namespace TE {
	using System;


	public class GuiSliderVertical : GuiWidget {
		
		private string text;
		private string textSelected;
		private string[] valueNames;
		private int valueNameNum;
		private int charNum;
		private int highlightCharNum;
		private float highlightLerp;
		private float highlightLerpMovablePart;
		private float lerpedScale;
		private ColorF lerpedColorText;
		private ColorF lerpedColorValueText;
		private ColorF lerpedColorBg;
		private ColorF lerpedColorMovablePart;
		private MouseState mouse;
		private KeyboardState keyboard;
		private GuiStyle style = GuiManager.CurrentGuiStyle;
		private bool isSelected;
		private readonly float height;
		private float colorLerpUpChangeSpeed = 6f;
		private float colorLerpDownChangeSpeed = 1f;
		private float scaleLerpMax = 1.01f;
		private OBRect2D sliderBB;
		private float sliderDrawPosY;
		private AdvanceMath.Vector2D sliderSize = new AdvanceMath.Vector2D(30.0f, 30.0f);
		private bool isSliderMoved;
		private int min;
		private int max;
		private float normalizedValue;
		private int value;
		private float topEdgePos;
		private float audioPitch;
		private GuiSliderVerticalValueChangeDelegate dg;

		private static readonly float width = 12.0f;

		// Constructors
		public GuiSliderVertical(string text, int min, int max, string[] valueNames, AdvanceMath.Vector3D position, float height, GuiWidget parent, float audioPitch)
			: base(new AdvanceMath.Vector3D(position.X + (32.0f - width) * 0.5f, position.Y, position.Z), new AdvanceMath.Vector2D(width, height), parent) {
				
			this.text = text;
			this.valueNames = valueNames;


			// Update this gui
			base.Update(0.0f, 0.0f);
			
			this.audioPitch = audioPitch;
			
			
			Log.Write(min >= max, "Gui slider max value must be greater than min value.", DebugLevel.Error);
			this.min = min;
			this.max = max;
			this.value = min;


			if (valueNames != null && valueNames.Length != max - min + 1) {
				Log.Write(min >= max, "Gui slider valueNames length doesn't fit the number of different values.", DebugLevel.Error);
			}
			
			ValueAndTextVisible = true;
			
			// Set mouse and keyboard
			this.mouse = InputManager.GetMenuInput().MouseState;
			this.keyboard = InputManager.GetMenuInput().KeyboardState;
			
			sliderBB = new OBRect2D(CalculateSliderXPosition(), CalculateSliderYPosition(value), sliderSize.X, sliderSize.Y, sliderSize.X * 0.5f, sliderSize.Y * 0.5f, ZPosition - 0.5f, 0.0f);
			
			sliderDrawPosY = CalculateSliderYPosition(value);
			
			IsWidgetEnabled = true;
			this.height = height - (sliderSize.Y * 0.5f);
			
		}

		public override void Update(float deltaTime, float realDeltaTime) {
			
			if (IsWidgetEnabled) {
				// Calculate mouse position
				AdvanceMath.Vector3D momPos = GraphicsManager.Camera.MouseToWorldPoint(mouse.Position, ZPosition).ToVector3D(ZPosition);

				// Test if mouse is on the button
				if(BoundingShape.CollidesWith(momPos) || isSliderMoved) {
					// if it is, test if no other element has already focused itself
					if (TryGetFocus()) {
						// if it haven't, test if the slider already was in focus
						if (!isSelected && !isSliderMoved) {
							// if the slider wasn't in focus, play the "hover" audio
							ISoundPlayer playerr = SoundManager.PlaySound(style.sndHover);
							playerr.PlaybackSpeed = audioPitch;
							isSelected = true;
						}
						highlightLerp += colorLerpUpChangeSpeed * realDeltaTime;
					}
				} else {
					// if it isn't, test if this slider was in focus
					ReleaseFocusIfNeeded();
					isSelected = false;
					highlightLerp -= colorLerpDownChangeSpeed * realDeltaTime;
				}

				if (sliderBB.CollidesWith(momPos)) {
					// Test if mouse can focus
					if (TryGetFocus()) {
						highlightLerpMovablePart += colorLerpUpChangeSpeed * realDeltaTime;
						if (mouse.IsJustPressed(MouseButton.Left)) {
							isSliderMoved = true;
						}
					}
				}

				if (isSliderMoved) {
					if (mouse.IsDown(MouseButton.Left)) {
						normalizedValue = CalculateNormalizedValue(momPos);
						value = CalculateFinalValue(normalizedValue);
						OnValueChange();
					}
					if (mouse.IsJustReleased(MouseButton.Left)) {
						ReleaseFocusIfNeeded();
						normalizedValue = CalculateNormalizedValue(momPos);
						value = CalculateFinalValue(normalizedValue);
						isSliderMoved = false;

						OnValueChange();
					}
					highlightLerpMovablePart += colorLerpUpChangeSpeed * realDeltaTime;
				} else {
					if (isSelected && mouse.IsJustPressed(MouseButton.Left)) {
						normalizedValue = CalculateNormalizedValue(momPos);
						value = CalculateFinalValue(normalizedValue);

						OnValueChange();
					}
					highlightLerpMovablePart -= colorLerpDownChangeSpeed * realDeltaTime;
				}

				sliderBB.XPos = CalculateSliderXPosition();
				sliderBB.YPos = CalculateSliderYPosition(value);
				if (sliderDrawPosY < sliderBB.YPos) {
					sliderDrawPosY += 10.0f * realDeltaTime * (sliderBB.YPos - sliderDrawPosY);
				} else {
					sliderDrawPosY -= 10.0f * realDeltaTime * (sliderDrawPosY - sliderBB.YPos);
				}

				// Clamp values
				highlightLerp = Matf.ClampToZeroOneRange(highlightLerp);
				highlightLerpMovablePart = Matf.ClampToZeroOneRange(highlightLerpMovablePart);

				// Calculate interpolated
				lerpedScale = Matf.CosineInterpolate(1.0f, scaleLerpMax, Math.Max(highlightLerp, highlightLerpMovablePart));
				lerpedColorText = Matf.LinearInterpolate(style.buttonTextColor, style.buttonTextColorFocused, Math.Max(highlightLerp, highlightLerpMovablePart));
				lerpedColorValueText = Matf.LinearInterpolate(ColorF.Transparent, style.sliderValueTextColorFocused, Math.Max(highlightLerp, highlightLerpMovablePart));
				lerpedColorBg = Matf.LinearInterpolate(style.sliderColor, style.sliderColorFocused, highlightLerp);
				lerpedColorMovablePart = Matf.LinearInterpolate(style.sliderMovablePartColor, style.sliderMovablePartColorFocused, highlightLerpMovablePart);

				// Decide what text to display
				valueNameNum = value - min;


			}

			base.Update(deltaTime, realDeltaTime);

		}//Update

		public override void Draw() {

			style.buttonTextStyle.SetCorrection(true);
			GraphicsManager.Core.DrawQuad3D(
				boundingBox.UpperLeftCorner.ToVector3D(sliderBB.ZPos),
				boundingBox.UpperRightCorner.ToVector3D(sliderBB.ZPos),
				boundingBox.LowerRightCorner.ToVector3D(sliderBB.ZPos),
				boundingBox.LowerLeftCorner.ToVector3D(sliderBB.ZPos),
				lerpedColorBg
			);
		
			style.sliderMovablePartTexture.Draw(sliderBB.XPos, sliderDrawPosY, sliderBB.ZPos, 0.0f, lerpedScale, lerpedScale, lerpedColorMovablePart, BlendingMode.Default);

			// draw text
			if (ValueAndTextVisible) {
				// Draw slider text name
				style.buttonTextStyle.DrawString(text, XPosition - 32.0f, YPosition - (32.0f - width) * 0.5f - 8.0f, ZPosition, lerpedColorText, lerpedScale, 1.0f, 0.0f, TextAlignment.Right, BlendingMode.Additive);
				// Draw slider value
				string valueString;
				if (valueNames != null) {
					valueString = valueNames[valueNameNum];
				} else {
					valueString = value.ToString();
				}
				style.buttonTextStyle.DrawString(valueString, XPosition, YPosition + sliderBB.Height * 0.5f + height * 0.5f - 16.0f - 4.0f, ZPosition, lerpedColorValueText, lerpedScale * 0.75f, 0.75f, 0.0f, TextAlignment.Center, BlendingMode.Additive);
			}
		}
		
		
		/// <summary>
		/// Gets the normalized value of the slider.
		/// </summary>
		/// <value>
		/// The normalized value. Value in from 0 to 1.
		/// </value>
		public float NormalizedValue {
			get {
				return normalizedValue;
			}
		}
		
		/// <summary>
		/// Gets or sets the absolute value of the widget. Value must be in range from <see cref="Min"/> to <see cref="Max"/>.
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
		public int AbsoluteValue {
			get {
				return value;
			}
			set {
				this.value = value;
				OnValueChange();
			}

		}
		
		/// <summary>
		/// Gets or sets the absolute value of the widget.
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
		public int Value {
			get {
				return value;
			}
			set {
				this.value = Matf.ClampToRange(value, min, max);
				
				if (dg != null) {
					dg.Invoke(this);
				}
			} 
		}
		
		
		public bool IsSelected {
			get {
				return isSelected;
			}
		}
		
		public bool ValueAndTextVisible{get;set;}
		
		
		private float CalculateNormalizedValue(AdvanceMath.Vector3D mousePosition) {
			mousePosition -= this.Position;
			return Matf.ClampToZeroOneRange(mousePosition.Y / height);
		}
		
		private int CalculateFinalValue(float normalizedValue) {
			return (int)Math.Round(min + (max - min) * normalizedValue);
		}
		

		private float CalculateSliderXPosition() {
			return Position.X + 16.0f - (32.0f - width) * 0.5f;
		}

		private float CalculateSliderYPosition(int finalValue) {
			float halfSliderY = sliderSize.Y * 0.5f;	// half of slider movable part height

			// Position of slider is start position of the widget, center of the slider movable part (symetric) and interval of movable part from start to end position of the widget (minus half of slider movable height because of the center positioning) and Interpolation of (min/max) and actual value
			return Position.Y + halfSliderY + ((height - halfSliderY) / ((float)(max - min) ) * (value - min));
		}
		
		
		/// <summary>
		/// Occurs when an event calls OnValueChange();
		/// </summary>
		public event GuiSliderVerticalValueChangeDelegate OnValueChanged {
			add {
				dg += value;
			}
			remove {
				dg -= value;
			}
		}
		
		private void OnValueChange() {
			if (dg != null) {
				dg.Invoke(this);
			}
		}
		
	}

}
