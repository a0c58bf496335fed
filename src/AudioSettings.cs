using AdvanceMath;

namespace TE
{
    /// <summary>
    /// How loud a sound player is heard from where the listener is.
    /// </summary>
    public static class AudioSettings
    {
        /// <summary>
        /// MaxVolume within MinDistance of the listener, MinVolume from MaxDistance on, and a
        /// straight line between the two in between.
        /// </summary>
        public static float GetAttenuatedVolume(ISoundPlayer player)
        {
            float distance = (player.Position - SoundManager.Core.ListenerPosition).Magnitude;
            if (distance <= player.MinDistance)
                return player.MaxVolume;
            if (distance >= player.MaxDistance)
                return player.MinVolume;
            return Matf.LinearInterpolate(player.MaxVolume, player.MinVolume, (distance - player.MinDistance) * player.OnePerDistanceDiff);
        }
    }
}
