// Stand-in for the AdvanceMath library (no package registry serves it): the MathHelper constants,
// written from the engine's callers. Only the members that src/ uses are here.
using System;

namespace AdvanceMath
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
    }
}
