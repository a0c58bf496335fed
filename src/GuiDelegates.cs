/*
 * Each handler receives the single control whose event fired, so one method can serve several
 * controls by checking its argument.
 */
namespace TE
{
    public delegate void GuiButtonClickDelegate(GuiButton button);
    public delegate void GuiCheckBoxCheckedChangedDelegate(GuiCheckbox checkbox);
    public delegate void GuiKeyBindingFieldClickDelegate(GuiKeyBindingField button);
    public delegate void GuiSliderValueChangeDelegate(GuiSliderHorizontal slider);
    public delegate void GuiSliderVerticalValueChangeDelegate(GuiSliderVertical slider);
}
