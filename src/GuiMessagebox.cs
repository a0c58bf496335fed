/*
 * A 450 × 200 message window with a translated title, a translated body text and an OK button.
 * Clicking OK or pressing Enter runs the optional callback, removes the button and closes the
 * window. The two shorter constructors centre the box on the camera position at Z -0.5.
 */
using System;
using AdvanceMath;
using Jint.Native;

namespace TE
{
    public class GuiMessagebox : GuiContainerWindow
    {     
        private static float w = 450;
        private static float h = 200;

        private string text;

        private GuiButton buttonOk;

        private Action onOkButton;

        /// <summary>
        /// The box's top-left corner is the camera position minus (225, 100), which centres the 450
        /// × 200 box on the camera.
        /// </summary>
        public GuiMessagebox(string titleKey, string textKey, GuiWidget parent)
            : this(titleKey, textKey, 
            new Vector3D(GraphicsManager.Camera.Position.X - w * 0.5f,
            GraphicsManager.Camera.Position.Y - h * 0.5f, -0.5f), null, parent)
        {
            
        }

        public GuiMessagebox(string titleKey, string textKey, Action onOkButtonClick, GuiWidget parent)
            : this(titleKey, textKey,
            new Vector3D(GraphicsManager.Camera.Position.X - w * 0.5f,
            GraphicsManager.Camera.Position.Y - h * 0.5f, -0.5f), onOkButtonClick, parent)
        {
        }
        

        public GuiMessagebox(string titleKey, string textKey, Vector3D position, Action onOkButtonClick, GuiWidget parent)
            : base(TranslationManager.Get(titleKey), position, new Vector2D(w, h), parent)
        {
            text = TranslationManager.Get(textKey);

            string ok = TranslationManager.Get("ok");
            // Half the label width at 0.8 scale. Subtracting it from w/2 centres the button label,
            // which sits 45 units above the bottom edge.
            var lenght2 = style.buttonTextStyleBig.GetWidth(ok)*0.8f*0.5f;

            this.buttonOk = new GuiButton(ok, new Vector3D(w * 0.5f - lenght2, h - 45, ZPosition), this, 1);
            this.buttonOk.OnClicked += buttonOk_OnClicked;
            this.buttonOk.ShouldRenderDofMask = true;

            this.onOkButton = onOkButtonClick;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Once the box is removed, Update stops, so a later Enter cannot run the callback
            // again.
            if (IsRemoved)
            {
                return;
            }

            if (InputManager.GetMenuInput().KeyboardState.IsJustPressed(Key.Enter))
            {
                // The handler never reads its argument, so null is passed.
                buttonOk_OnClicked(null);
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
 	        base.Draw();

            float lenScale = 0.45f;

            var lineHeight = style.paragraphTextStyle.GetHeight(text);
            // The top margin is 10% of the space left after the scaled text height. For example, a
            // scaled height of 200 and a line height of 60 give 0.1 × (200 - 27) = 17.3.
            var offsetMarginV = 0.1f * (this.boundingBox.ScaledHeight - lineHeight * lenScale);

            float x, y, z;
            // x is the window's horizontal centre, which matches the centred alignment below. z is
            // offset by -2 from the window.
            x = this.XPosition + this.boundingBox.Width * 0.5f;
            y = this.YPosition + this.headerHeight + 3+ offsetMarginV;
            z = this.ZPosition - 2;
            
            this.style.paragraphTextStyle.DrawString(text, x, y, z, this.lerpedColorParagraph, lenScale, lenScale, 0, TextAlignment.Center, BlendingMode.Additive);
        
        }

        /// <summary>
        /// The callback runs before the button and the window are removed.
        /// </summary>
        public void buttonOk_OnClicked(GuiWidget button)
        {
            if (onOkButton != null)
            {
                onOkButton();
            }

            buttonOk.RemoveIfIsNotNull();
            OnClose();
        }
    }
}
