/*
 * Bit flags for collision categories that combine with the | operator; for example, Walls | Items
 * gives 1 + 4 = 5.
 */
using System;

namespace TE
{
    [Flags]
    public enum PhysicsCollisionGroup
    {
        None = 0,
        /// <summary>
        /// All is Int32.MaxValue, which sets bits 0 through 30, so it includes every member below.
        /// </summary>
        All = Int32.MaxValue,
        Walls = 1,
        DynamicBodies = 2,
        Items = 4,
        Sensors = 8,
        Particles = 16,
        OwnWorld = 32,

        /// <summary>
        /// Ragdolls0 through Ragdolls20 use bits 6 to 26, that is 64 up to 67108864, which leaves
        /// bits 27 to 30 unnamed but still set in All.
        /// </summary>
        Ragdolls0 = 64,
        Ragdolls1 = 128,
        Ragdolls2 = 256,
        Ragdolls3 = 512,
        Ragdolls4 = 1024,
        Ragdolls5 = 2048,
        Ragdolls6 = 4096,
        Ragdolls7 = 8192,
        Ragdolls8 = 16384,
        Ragdolls9 = 32768,
        Ragdolls10 = 65536,
        Ragdolls11 = 131072,
        Ragdolls12 = 262144,
        Ragdolls13 = 524288,
        Ragdolls14 = 1048576,
        Ragdolls15 = 2097152,
        Ragdolls16 = 4194304,
        Ragdolls17 = 8388608,
        Ragdolls18 = 16777216,
        Ragdolls19 = 33554432,
        Ragdolls20 = 67108864
    }
}
