using Microsoft.Xna.FrameworkMono;
using AdvanceMath;
using TE;

namespace TE
{
    /// <summary>
    /// A Rumble is governed by the GamepadRumbler object which enables only a single rumble at the same time.
    /// </summary>
    public class GamepadRumble
    {
        private float _power;
        private readonly float _lengthSeconds;
        private readonly bool _fadeTowardsEnd;
        private readonly bool _fadeInTowardsEnd;

        private float time;
        private bool isAlive;

        public GamepadRumble(float startPower, float lengthSeconds, bool fadeTowardsEnd, bool fadeInTowardsEnd = false)
        {
            _power = startPower;
            _lengthSeconds = lengthSeconds;
            _fadeTowardsEnd = fadeTowardsEnd;
            _fadeInTowardsEnd = fadeInTowardsEnd;

            time = 0;
            isAlive = true;
        }

        public bool IsAlive
        {
            get { return isAlive; }
        }

        public void Register()
        {
            InputManager.GetInput(PlayerIndex.One).GamepadRumbler.AddRumble(this);
        }

        public void SetPower(float power)
        {
            this._power = power;
        }

        public float Update(float realDeltatime)
        {
            // Store the current power
            float totalPower = _power;

            // If this rumble has an end to it...
            if (_lengthSeconds > 0)
            {
                // Fade based on the progress of the rumble (from _power to 0)
                if (_fadeTowardsEnd)
                {
                    totalPower *= System.Math.Max(0, (_lengthSeconds - time) / (float)_lengthSeconds);
                }
                // Sometimes the rumble should fade *in* instead of fading out
                else if (_fadeInTowardsEnd)
                {
                    totalPower *= System.Math.Max(0, (1 - (_lengthSeconds - time) / (float)_lengthSeconds));
                }

                // Next update the time variable
                time += realDeltatime;

                // Lastly check to see if this rumble is still alive
                isAlive = time < _lengthSeconds;
            }
            // If the rumble does not have an end, the power is used as it is.


            // Return the new power to the rumbler
            return totalPower;
        }

        public void Remove()
        {
            isAlive = false;
        }

    }
}
