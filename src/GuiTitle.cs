/*
 * Heading that cannot be clicked. Its box is sized from the untranslated key's width in the button
 * text style and 60% of that style's line height, while the text drawn is the translated string in
 * the title style. MagnetUpdaterMenuStyle skips titles, so they never snap. When RenderDofMask is
 * set and the rendering mode is Blurriness, a mask texture is also drawn at the centre of the box.
 */
using AdvanceMath;
using Key = OpenTK.Input.Key;
using OpenTK.Input;
namespace TE
{
    public class GuiTitle : GuiWidget // using GuiStyle Package
    {
        string text;

        MouseState mouse;
        KeyboardState keyboard;
        GuiStyle style = GuiManager.CurrentGuiStyle;
        public GuiTitle(string translationManagerKey, Vector3D position, GuiWidget parent)
            : base(position, new Vector2D(GuiManager.CurrentGuiStyle.buttonTextStyle.GetWidth(translationManagerKey), GuiManager.CurrentGuiStyle.buttonTextStyle.LineHeight * 0.6f), parent)
        {
            this.text = TranslationManager.Get(translationManagerKey);
            this.mouse = InputManager.GetMenuInput().MouseState;
            this.keyboard = InputManager.GetMenuInput().KeyboardState;
            this.IsWidgetEnabled = true;
        }
        /// <summary>
        /// Each instance fetches the mask texture when it is built.
        /// </summary>
        ITexture texDofMask = GraphicsManager.GetTexture("menudofmask");
        public bool RenderDofMask;
        public override void Draw()
        {
            style.titleTextStyle.SetCorrection(true);
            style.titleTextStyle.DrawString(this.text, this.XPosition, this.YPosition, this.ZPosition, color: style.titleTextColor);
            if (this.RenderDofMask && GraphicsManager.RenderingMode == RenderMode.Blurriness)
            {
                // The mask is centred on the box and scaled 5 across and 1.5 down.
                texDofMask.Draw(this.XPosition + this.boundingBox.Width * 0.5f, this.YPosition + this.boundingBox.Height * 0.5f, ZPosition, 0, 5, 1.5f, ColorF.White, BlendingMode.Default);
            }
        }
    }
}
