/*
 * Fills the GuiStyle properties with a dark translucent theme: black window colors and white text
 * and control colors, with Focused variants that have a higher fourth component. Fonts, textures
 * and sounds are looked up by key in TextManager, GraphicsManager and SoundManager, so those
 * assets must already be loaded when this constructor runs.
 */
namespace TE
{
    public class GuiStyleTransparentDark : GuiStyle
    {
        public GuiStyleTransparentDark()
        {
            //Window
            titleTextStyle = TextManager.GetTextStyle("GeosansLight");
            titleTextColor = new ColorF(1.0f, 1.0f, 1.0f, .9f);

            //Window
            windowColor = new ColorF(0.0f, 0.0f, 0.0f, 0.1f);
            // The window color differs from its focused variant only in the fourth component: 0.1
            // unfocused against 0.76 focused.
            windowColorFocused = new ColorF(0.0f, 0.0f, 0.0f, .76f);

            //Window header
            windowHeaderColor = new ColorF(0.0f, 0.0f, 0.0f, 0.06f);
            windowHeaderColorFocused = new ColorF(0.0f, 0.0f, 0.0f, .3f);

            //Text
            paragraphTextStyle = TextManager.GetTextStyle("GeosansLight");
            paragraphTextColor = new ColorF(1.0f, 1.0f, 1.0f, 0.1f);
            paragraphTextColorFocused = new ColorF(1.0f, 1.0f, 1.0f, .75f);

            //Button
            buttonTextStyle = TextManager.GetTextStyle("GeosansLight");
            buttonTextStyleBig = TextManager.GetTextStyle("GeosansLight");
            buttonTextColor = new ColorF(1.0f, 1.0f, 1.0f, 0.6f);
            buttonTextColorFocused = new ColorF(1.0f, 1.0f, 1.0f, 1f);
            // Pressed button text, at 0.5, is dimmer than both the normal 0.6 and the focused 1.0.
            buttonTextColorPressed = new ColorF(1.0f, 1.0f, 1.0f, 0.5f);

            //Slider
            sliderColor = new ColorF(1.0f, 1.0f, 1.0f, 0.2f);
            sliderColorFocused = new ColorF(1.0f, 1.0f, 1.0f, 0.3f);

            //Slider movable part
            sliderMovablePartColor = new ColorF(1.0f, 1.0f, 1.0f, 0.4f);
            sliderMovablePartColorFocused = new ColorF(1.0f, 1.0f, 1.0f, .5f);
            sliderValueTextColorFocused = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
            sliderMovablePartTexture = GraphicsManager.GetTexture("gui_sliderknob");

            //Checkbox
            checkboxColor = new ColorF(1.0f, 1.0f, 1.0f, 0.75f);
            checkboxColorFocused = new ColorF(1.0f, 1.0f, 1.0f, 1f);
            checkboxUncheckedTexture = GraphicsManager.GetTexture("gui_checkbox_unchecked");
            checkboxCheckedTexture = GraphicsManager.GetTexture("gui_checkbox_checked");

            sndSelect = SoundManager.Get("gui_select");
            sndHover = SoundManager.Get("gui_hover");
        }
    }
}
