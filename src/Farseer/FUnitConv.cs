/*
 * Converts lengths and vectors between display units and physics simulation units by multiplying
 * by the scale constants in PhysicsManager. The two vector extension methods also convert between
 * the AdvanceMath and Farseer vector types, scaling X and Y separately, so a display vector
 * becomes a Farseer vector and the other way round.
 */
using FarseerPhysics331;
using TE;

namespace Farseer
{
    public static class FUnitConv
    {
        public static float ToSimUnits(float dispUnits)
        {
            return dispUnits * PhysicsManager.DISPLAY_TO_SIM_UNITS;
        }

        public static float ToDispUnits(float simUnits)
        {
            return simUnits * PhysicsManager.SIM_TO_DISPLAY_UNITS;
        }

        public static FarseerPhysics331.Vector2 ToSimUnits(this AdvanceMath.Vector2D dispUnits)
        {
            return new FarseerPhysics331.Vector2(
                dispUnits.X * PhysicsManager.DISPLAY_TO_SIM_UNITS,
                dispUnits.Y * PhysicsManager.DISPLAY_TO_SIM_UNITS
                );
        }

        public static AdvanceMath.Vector2D ToDispUnits(this FarseerPhysics331.Vector2 simUnits)
        {
            return new AdvanceMath.Vector2D(
                simUnits.X * PhysicsManager.SIM_TO_DISPLAY_UNITS,
                simUnits.Y * PhysicsManager.SIM_TO_DISPLAY_UNITS
                );
        }
    }
}
