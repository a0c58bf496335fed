/*
 * Shows a modal-style window that waits for the next key or mouse button and reports it as the new
 * binding. Each frame, Update polls the gamepad first: B just pressed closes the window without
 * binding, and A, B or Start held skips the rest of that frame. Otherwise it scans every Key
 * value, then each mouse button. The first one found fires OnKeyBindingChanged with the original
 * and new binding, removes the cancel button and closes. Clicking the cancel button runs the
 * optional callback and closes without binding.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{

	public class GuiKeyBindingbox : GuiContainerWindow
	{
		/// <summary>
		/// Shared window size, used both as the window size and to centre it on the camera.
		/// </summary>
		private static float w = 450;
		private static float h = 200;
		
		string text;

		GuiButton buttonCancel;
		
		Action onOkButton;
		
		KeyOrButton originalKey;
		
		bool mouseLeftHasBeenRealeased;
		
		public event Action<KeyOrButton, KeyOrButton> OnKeyBindingChanged;
		
		/// <summary>
		/// Centres the window on the camera by subtracting half the size: with a camera at (1000,
		/// 500), the window's corner is at (775, 400).
		/// </summary>
		public GuiKeyBindingbox(string titleKey, string textKey, KeyOrButton keyToBind, GuiWidget parent)
			: this(titleKey, textKey, keyToBind, new Vector3D(GraphicsManager.Camera.Position.X - w / 2, GraphicsManager.Camera.Position.Y - h / 2, -0.5f), null, parent)
		{
		}
		
		public GuiKeyBindingbox(string titleKey, string textKey, KeyOrButton keyToBind, Action onOkButtonClick, GuiWidget parent)
			: this(titleKey, textKey, keyToBind, new Vector3D(GraphicsManager.Camera.Position.X - w / 2, GraphicsManager.Camera.Position.Y - h / 2, -0.5f), onOkButtonClick, parent)
		{
		}
		
		/// <summary>
		/// Filled with every value of the Key enum in the constructor, so any key can be bound.
		/// </summary>
		private List<Key> acceptedKeys = new List<Key>();
		
		public GuiKeyBindingbox(string titleKey, string textKey, KeyOrButton keyToBind, Vector3D position, Action onOkButtonClick, GuiWidget parent)
			: base(TranslationManager.Get(titleKey), position, new Vector2D(w, h), parent)
		{
			// Builds the prompt from the "bindakeytext" translation, replacing {key} with the
			// translated name of the action in square brackets.
			this.text = TranslationManager.Get("bindakeytext").Replace("{key}", "[" + TranslationManager.Get(textKey) + "]");

			string okButtonText = TranslationManager.Get("cancel");

			// Half of 80% of the label width, used to shift the button left so it sits near the
			// middle: a 100-wide label gives 40, so x = 225 - 40 = 185.
			float textWidth = style.buttonTextStyleBig.GetWidth(okButtonText) * 0.8f * 0.5f;

			// y = h - 45 = 155, near the bottom edge of the 200-high window.
			this.buttonCancel = new GuiButton(okButtonText, new Vector3D(w * 0.5f - textWidth, (h - 45), ZPosition), this, 1);
			this.buttonCancel.OnClicked += this.buttonOk_OnClicked;
			this.buttonCancel.ShouldRenderDofMask = true;

			this.onOkButton = onOkButtonClick;
			
			this.originalKey = keyToBind;

			var test = EnumHelper.GetEnumValues(typeof(Key));
			foreach (Key key in test)
			{
				acceptedKeys.Add(key);
			}
			
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			base.Update(deltaTime, realDeltaTime);
			
			if (GamepadInputManager.IsAnyGamepadConnected)
			{
				
				var input = TE.InputManager.GetMenuInput().GamepadStateCombined;
				
				bool buttonA = input.GetButtonState(GamepadButton.A) == KeyOrButtonState.JustPressed
					|| input.GetButtonState(GamepadButton.A) == KeyOrButtonState.Pressed;
				bool buttonBjust = input.GetButtonState(GamepadButton.B) == KeyOrButtonState.JustPressed; //<< because when quitting popups the back key is still being pressed when GuiKeyBindingbox is opened at first
				bool buttonB = input.GetButtonState(GamepadButton.B) == KeyOrButtonState.Pressed || buttonBjust;
				bool buttonStart = input.GetButtonState(GamepadButton.Start) == KeyOrButtonState.JustPressed
					|| input.GetButtonState(GamepadButton.Start) == KeyOrButtonState.Pressed;
				
				if (buttonBjust) //quit, cancel awaiting key binding
				{
					this.buttonCancel.Remove();
					this.OnClose();
					return;
				}
				
				// Any of these held returns before the keyboard and mouse scan, so no binding is
				// taken while they are held.
				bool button = buttonA || buttonB || buttonStart;
				if (button)
				{
					return;
				}
				
			}
			
			// i caches the count and j walks the list. The first key that is down or just pressed
			// is bound, and break stops the scan.
			for (int i = acceptedKeys.Count, j = 0; j < i; j++)
			{
				var keyI = acceptedKeys[j];
				
				int ii = (int)keyI;
				var key = (Key)ii;
				if (keyboard.IsDown(key) || keyboard.IsJustPressed(key))
				{
					this.BindKey(key);
					this.buttonCancel.Remove();
					this.OnClose();
					break;
				}
			}
			
			for (int i = 0; i < mouse.ButtonCount; i++)
			{
				// Latches to true the first frame the left button is seen up. Until then, no mouse
				// button binds, so the click that opened the window is not taken as the binding.
				if (!mouse.IsDown(MouseButton.Left) && (mouseLeftHasBeenRealeased == false))
				{
					mouseLeftHasBeenRealeased = true;
				}
			
				if (mouse.IsDown((MouseButton)i) || mouse.IsJustPressed((MouseButton)i))
				{
					if (mouseLeftHasBeenRealeased)
					{
						
						if (buttonCancel.IsSelected)
						{
							if (i == (int)MouseButton.Left)
							{
								return; //the user clicked cancel, because buttonCancel has higher ZPosition and thus is first in the queue, processed before GuiKeyBindingbox, so GuiKeyBindingbox is invoked after GuiButtonClick within te same game loop
							}
						}
						
						this.BindKey((MouseButton)i);
						this.buttonCancel.Remove();
						this.OnClose();
						break;
					}
				}
			}
		}

		public override void Draw()
		{
			base.Draw();

			float textScale = 0.45f;

			float useableHeight = this.boundingBox.ScaledHeight;

			// Moves the text down by 10% of the height left over after the scaled text height.
			AdvanceMath.Vector2D textOffset = new AdvanceMath.Vector2D(0, ((useableHeight - style.paragraphTextStyle.GetHeight(text) * textScale) * 0.1f));

			// x is the window's horizontal centre, matching the centred alignment below. y starts
			// 3 units under the header.
			Vector3D pos = new Vector3D(this.XPosition + this.boundingBox.Width * 0.5f, this.YPosition + this.headerHeight + 3 + textOffset.Y, ZPosition - 2);

			style.paragraphTextStyle.DrawString(text, pos.X, pos.Y, pos.Z, this.lerpedColorParagraph, textScale, textScale, 0, TextAlignment.Center, BlendingMode.Additive);
		}

		private void buttonOk_OnClicked(GuiWidget button)
		{
			if (this.onOkButton != null)
			{
				this.onOkButton();
			}

			button.Remove();

			this.OnClose();
		}
		/// <summary>
		/// Raises the event only when it has subscribers; otherwise the chosen key is dropped.
		/// </summary>
		void BindKey(KeyOrButton keyOrButton)
		{
			if (OnKeyBindingChanged != null)
				this.OnKeyBindingChanged(this.originalKey, keyOrButton);
		}


	}
}
