/*
 * Lists the kinds of test data event that can be recorded, from player, clone and swap positions
 * to level changes, pause menu, orb, console and voice-over events.
 */
using AdvanceMath;
using AdvanceMath.Geometry2D;

namespace TE
{
    public enum TestDataPositionType
    {
        PlayerPosition,
        PlayerDeathPosition,
        CloneDeathPosition,
        LevelChange,
        SwapShootPosition,
        /// <summary>
        /// The explicit 6 skips 5, since SwapShootPosition is 4, and the entries after it continue
        /// at 7, 8, 9.
        /// </summary>
        SwapHitClonePosition = 6,
        SwapHitWallPosition,
        SwapHitLightPosition,
        CloneCreatedPosition,
        CloneCreatedOnInvalidLightPosition,
        EnteredPauseMenu,
        ReturnedFromPauseMenu,
        OrbFound,
        ConsoleInteracted,
        TeleportMachineBigUsed,
        VoiceOverOrSubtitleInterrupted
    }
}
