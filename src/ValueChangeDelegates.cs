/*
 * Declares a callback type whose only argument is the GuiTextfield instance.
 */
namespace TE
{
    public delegate void TextfieldValueChangeDelegate(GuiTextfield textfield);
}
