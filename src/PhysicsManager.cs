/*
 * Holds the global physics core and joint factory, both Farseer-backed and created once by Init.
 * It also defines unit constants: 200 display units make one simulation unit, and the default step
 * is 1/120 second.
 */
using AdvanceMath;

namespace TE
{
    public class PhysicsManager
    {
        public const float DISPLAY_TO_SIM_UNITS  = 0.005f;    // 200 pixeliä = 1 metri.
        public const float SIM_TO_DISPLAY_UNITS = 200f;
        public const float TIMESTEP_DEFAULT     = 0.008333334f; // Fysiikkamaailman oletus timestep. Tämä määrä simuloidaan yhdessä 'askeleessa'. Luku on 1/120, eli 120 hertsin default.
        static bool isInitialized = false;

        internal static void Init()
        {
            // Repeated calls leave the existing instances in place.
            if (!isInitialized)
            {
                JointFactory = new Farseer.Farseer_JointFactory();
                Core = new Farseer.Farseer_PhysicsCore();
                isInitialized = true;
            }
        }

        public static IPhysicsCore Core { get; set; }
        public static IJointFactory JointFactory { get; set; }
    }
}
