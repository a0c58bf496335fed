/*
 * Holds the fonts, colors, textures and sounds that GUI elements read when they are built. Setters
 * are protected, so a concrete subclass fills the values in its constructor, as
 * GuiStyleTransparentDark does, and code outside the hierarchy can only read them. Most visual
 * settings come as a plain value and a Focused variant, and button text and textures add a Pressed
 * variant.
 */
namespace TE
{
    /// <summary>
    /// Collection of several properties required to construct gui elements.
    /// </summary>
    public abstract class GuiStyle
    {
        /// <summary>
        /// A text style can be null if the subclass asked TextManager for a font key that was never
        /// registered.
        /// </summary>
        public ITextStyle titleTextStyle { get; protected set; }
        public ColorF titleTextColor { get; protected set; }

        public ColorF windowColor { get; protected set; }
        public ColorF windowColorFocused { get; protected set; }

        public ColorF windowHeaderColor { get; protected set; }
        public ColorF windowHeaderColorFocused { get; protected set; }

        public ITextStyle paragraphTextStyle { get; protected set; }
        public ColorF paragraphTextColor { get; protected set; }
        public ColorF paragraphTextColorFocused { get; protected set; }

        public ITextStyle buttonTextStyle { get; protected set; }
        public ColorF buttonTextColor { get; protected set; }
        public ColorF buttonTextColorFocused { get; protected set; }
        public ColorF buttonTextColorPressed { get; protected set; }
        /// <summary>
        /// Textures and sounds are references handed out by the asset managers. This class has no
        /// disposal logic for them.
        /// </summary>
        public ITexture buttonTexture { get; protected set; }
        public ITexture buttonTextureFocused { get; protected set; }
        public ITexture buttonTexturePressed { get; protected set; }

        //Big buttons
        public ITextStyle buttonTextStyleBig { get; protected set; }


        public ColorF sliderColor { get; protected set; }
        public ColorF sliderColorFocused { get; protected set; }

        public ColorF sliderMovablePartColor { get; protected set; }
        public ColorF sliderMovablePartColorFocused { get; protected set; }
        public ITexture sliderMovablePartTexture { get; protected set; }
        public ColorF sliderValueTextColorFocused { get; protected set; }

        public ColorF checkboxColor { get; protected set; }
        public ColorF checkboxColorFocused { get; protected set; }
        public ITexture checkboxUncheckedTexture { get; protected set; }
        public ITexture checkboxCheckedTexture { get; protected set; }

        public ISound sndSelect { get; protected set; }
        public ISound sndHover { get; protected set; }
    }
}
