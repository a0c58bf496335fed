using FarseerPhysics331;

namespace Farseer
{
    public static class FUnitConv
    {
        public static float ToSimUnits(float dispUnits)
        {
            return dispUnits * 0.005f;
        }

        public static float ToDispUnits(float simUnits)
        {
            return simUnits * 200f;
        }

        public static FarseerPhysics331.Vector2 ToSimUnits(this AdvanceMath.Vector2D dispUnits)
        {
            return new FarseerPhysics331.Vector2(
                dispUnits.X * 0.005f,
                dispUnits.Y * 0.005f
                );
        }

        public static AdvanceMath.Vector2D ToDispUnits(this FarseerPhysics331.Vector2 simUnits)
        {
            return new AdvanceMath.Vector2D(
                simUnits.X * 200f,
                simUnits.Y * 200f
                );
        }
    }
}
