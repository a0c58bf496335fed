/*
 * Shows a fixed 450 by 200 yes/no dialog window, by default centered on the camera, and reports
 * the choice through a single Action<bool> callback. Both buttons and the Escape key route to the
 * two click handlers. Those handlers invoke the callback, remove the buttons and close the window.
 * Draw adds the question text on top of the base window drawing.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Really basic quick quastionbox with yes and no options.
    /// </summary>
    public class GuiQuestionbox : GuiContainerWindow
    {
        /// <summary>
        /// Kept static because the constructor initializers read them to place and size the window,
        /// and instance fields cannot be read there.
        /// </summary>
        static float w = 450;
        static float h = 200;

        string question;

        GuiButton buttonYes;
        GuiButton buttonNo;

        Action<bool> onButtonClick;

        /// <summary>
        /// Constructs the questionbox.
        /// </summary>
        /// <param name="thisDoesntUseTranslations">Set true if the parameter passed is already localized.</param>
        /// <param name="title">title of the questionbox</param>
        /// <param name="text">question</param>
        /// <param name="onButtonClick">method what is called when done</param>
        /// <param name="parent">Parent of this questionbox</param>
        public GuiQuestionbox(bool thisDoesntUseTranslations, string title, string text, Action<bool> onButtonClick, GuiWidget parent)
            : base(title, new Vector3D(GraphicsManager.Camera.Position.X- w * 0.5f, GraphicsManager.Camera.Position.Y - h * 0.5f, -0.5f), new Vector2D(w, h), parent)
        {
            this.question = text;

            this.onButtonClick = onButtonClick;

            this.style.buttonTextStyleBig.SetCorrection(true);

            string strYes = TranslationManager.Get("yes");
            // Layout comes from label width: width is 40 % of the measured text width. The Yes
            // button starts at 225 - 3 * width and No at 225 + 1.5 * width, both at y = h - 45 =
            // 155. A measured width of 60 gives width 24, so Yes sits at x = 153.
            float width = style.buttonTextStyleBig.GetWidth(strYes) * 0.8f * 0.5f;
            buttonYes = new GuiButton(strYes, new Vector3D(w * 0.5f - width * 3, h - 45, ZPosition), this, 1);
            buttonYes.OnClicked += buttonYes_OnClicked;

            string strNo = TranslationManager.Get("no");
            width = style.buttonTextStyleBig.GetWidth(strNo) * 0.8f * 0.5f;
            buttonNo = new GuiButton(strNo, new Vector3D(w * 0.5f + width * 1.5f, h - 45, ZPosition), this, 0.94f);
            buttonNo.OnClicked += buttonNo_OnClicked;

            buttonYes.RenderMoment = RenderMoment.BeforePostfxForwardRendering;
            buttonNo.RenderMoment = RenderMoment.BeforePostfxForwardRendering;
        }

        /// <summary>
        /// Constructs a questionbox. 
        /// <para>Position is the center of the screen.</para>
        /// </summary>
        public GuiQuestionbox(string titleKey, string questionKey, Action<bool> onButtonClick, GuiWidget parent)
            : this(titleKey, questionKey, new Vector3D(GraphicsManager.Camera.Position.X - w * 0.5f, GraphicsManager.Camera.Position.Y - h * 0.5f, -0.5f), onButtonClick, parent)
        {
        }

        /// <summary>
        /// Translates both keys before use, so callers pass translation keys here rather than
        /// finished text.
        /// </summary>
        public GuiQuestionbox(string titleKey, string questionKey, Vector3D position, Action<bool> onButtonClick, GuiWidget parent)
            : base(TranslationManager.Get(titleKey), position, new Vector2D(w, h), parent)
        {
            this.question = TranslationManager.Get(questionKey);

            this.onButtonClick = onButtonClick;

            string strYes = TranslationManager.Get("yes");
            float width = style.buttonTextStyleBig.GetWidth(strYes) * 0.8f * 0.5f;
            buttonYes = new GuiButton(strYes, new Vector3D(w * 0.5f - width * 3, h - 45, ZPosition), this, 1);
            buttonYes.OnClicked += buttonYes_OnClicked;

            string strNo = TranslationManager.Get("no");
            width = style.buttonTextStyleBig.GetWidth(strNo) * 0.8f * 0.5f;
            buttonNo = new GuiButton(strNo, new Vector3D(w * 0.5f + width * 1.5f, h - 45, ZPosition), this, 0.94f);
            buttonNo.OnClicked += buttonNo_OnClicked;

            buttonYes.RenderMoment = RenderMoment.BeforePostfxForwardRendering;
            buttonNo.RenderMoment = RenderMoment.BeforePostfxForwardRendering;
        }

        public override void Draw()
        {
            base.Draw();

            float tScale = 0.45f;
            // Places the text below the header by 10 % of the leftover height, where leftover is
            // the window height minus the text height at scale 0.45. A 200-high window and
            // 100-high text give 0.1 * (200 - 45) = 15.5.
            float yOffset = 0.1f * (boundingBox.ScaledHeight - style.paragraphTextStyle.GetHeight(question) * tScale); // Stretch/"valuta" the text to fit window width, but not to be scaled vertically.
            AdvanceMath.Vector3D pos = new Vector3D(XPosition + boundingBox.Width * 0.5f, YPosition + headerHeight + 3.0f + yOffset, ZPosition - 2f);
            style.paragraphTextStyle.DrawString(question, pos.X, pos.Y, pos.Z, lerpedColorParagraph, tScale, tScale, 0f, TextAlignment.Center, BlendingMode.Additive);
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Escape counts as answering No. It is checked before base.Update, so the callback
            // fires with false.
            if (keyboard.IsJustPressed(Key.Escape))
            {
                buttonNo_OnClicked(null);
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public void buttonYes_OnClicked(GuiWidget button)
        {
            // The callback runs before the buttons are removed and the window closes, so if it
            // throws, the dialog stays open with its buttons.
            this.onButtonClick(true);
            buttonYes.Remove();
            buttonNo.Remove();
            OnClose();
        }

        public void buttonNo_OnClicked(GuiWidget button)
        {
            this.onButtonClick(false);
            buttonYes.Remove();
            buttonNo.Remove();
            OnClose();
        }
    }
}
