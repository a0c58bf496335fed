namespace TE
{
    /// <summary>
    /// What each gamepad button presses on the keyboard or mouse, indexed by button id: Bindings in the game,
    /// MenuBindings in the menus. Unassigned entries press nothing. By default A clicks the left mouse button
    /// and B presses Escape.
    /// </summary>
    public class GamepadBindingConverter
    {
        public readonly KeyOrButton[] Bindings = DefaultBindings();
        public readonly KeyOrButton[] MenuBindings = DefaultBindings();

        public static GamepadButton GetbuttonForId(int id)
        {
            return (GamepadButton)id;
        }

        static KeyOrButton[] DefaultBindings()
        {
            KeyOrButton[] bindings = new KeyOrButton[(int)GamepadButton.None];
            bindings[(int)GamepadButton.A] = MouseButton.Left;
            bindings[(int)GamepadButton.B] = Key.Escape;
            return bindings;
        }
    }
}
