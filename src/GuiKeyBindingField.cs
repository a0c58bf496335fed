using AdvanceMath;

namespace TE
{
    /// <summary>
    /// A button that shows the key or button bound to one input; a click raises OnFieldClicked with
    /// the field, so the handler can ask for a new binding (GuiKeyBindingbox).
    /// </summary>
    public class GuiKeyBindingField : GuiButton
    {
        public event GuiKeyBindingFieldClickDelegate OnFieldClicked;

        public KeyOrButton Binding { get; private set; }

        public GuiKeyBindingField(KeyOrButton binding, Vector3D position, GuiWidget parent, float audioPitch)
            : base(binding.ToString(), position, parent, audioPitch)
        {
            Binding = binding;
            OnClicked += (button) =>
            {
                if (OnFieldClicked != null)
                {
                    OnFieldClicked(this);
                }
            };
        }
    }
}
