using System;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Plays a sound that fades in to a volume, holds it and fades out, while its pitch glides
    /// from a start pitch to a default pitch during the fade-in and on to an end pitch during the
    /// fade-out.
    /// </summary>
    public static class ModulatedSoundPlayer
    {
        public static void PlaySound(string soundKey, Vector3D position, float targetVol, float fadeInTime, float defaultVolTime, float fadeOutTime, float startPitch, float defaultPitch, float endPitch)
        {
            ISound sound = SoundManager.Get(soundKey);
            if (sound == null)
                return;
            ISoundPlayer player = SoundManager.Core.Play(sound, position, targetVol, true);
            player.PlaybackSpeed = startPitch;
            player.FadeIn(fadeInTime);
            float fadeOutStart = fadeInTime + defaultVolTime;
            float totalTime = Math.Max(0.01f, fadeOutStart + fadeOutTime);
            bool fadingOut = false;
            SceneManager.CurrentScene.InterpolatorManager.Create(0, totalTime, totalTime, false, i =>
            {
                float t = i.Value;
                if (t < fadeInTime)
                {
                    player.PlaybackSpeed = Matf.LinearInterpolate(startPitch, defaultPitch, t / fadeInTime);
                }
                else if (t < fadeOutStart)
                {
                    player.PlaybackSpeed = defaultPitch;
                }
                else
                {
                    if (!fadingOut)
                    {
                        fadingOut = true;
                        player.FadeOutAndRemove(fadeOutTime);
                    }
                    player.PlaybackSpeed = Matf.LinearInterpolate(defaultPitch, endPitch, fadeOutTime > 0 ? (t - fadeOutStart) / fadeOutTime : 1f);
                }
            }, null);
        }
    }
}
