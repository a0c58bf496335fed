namespace TE
{
    /// <summary>
    /// Runs one GamepadRumble at a time (a new one replaces the running one) and gives its power as OutputRumble.
    /// </summary>
    public class GamepadRumbler
    {
        GamepadRumble rumble;

        public float OutputRumble { get; private set; }

        public void AddRumble(GamepadRumble rumble)
        {
            this.rumble = rumble;
        }

        public void Update(float realDeltatime)
        {
            GamepadRumble current = rumble;
            OutputRumble = current != null && current.IsAlive ? current.Update(realDeltatime) : 0;
        }
    }
}
