/*
 * Drives a three-stage camera morph as a chain of callbacks: fade in, hold, fade out, then release
 * the player. Each stage starts the next from its completion callback. The shared interpolator
 * field holds the running fade so a new Morph can stop it. The currentMorph counter lets a hold
 * that belongs to a replaced morph notice and end silently.
 */
using System;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Morphs Globals.morphableCamera towards a target transformation for the morph_camera script
    /// functions: its MorphTargetInterpolation rises from its current value to 1 over fadeInTime,
    /// stays for morphedTime and falls back to 0 over fadeOutTime (game time). A new morph replaces
    /// the one running. Unless the movement is free, the player can't move until the morph ends.
    /// </summary>
    public static class CameraTransformationMorpher
    {
        /// <summary>
        /// Each Morph call increments this, and a pending hold compares its own number with it
        /// before going on.
        /// </summary>
        private static int currentMorph;
        private static Interpolator interpolator;
        private static GameControllerBase stoppedController;

        public static void Morph(GameControllerBase gameController, Vector3D targetPosition, float targetAngle, float fadeInTime,
            float morphedTime, float fadeOutTime, bool stopsPlayer)
        {
            IMorphableCamera camera = Globals.morphableCamera;
            if (camera == null)
            {
                Log.Write("Trying to morph the camera when no morphable camera is set.", DebugLevel.Warning);
                return;
            }

            // Stopping the old interpolator and releasing the old stopped controller come before
            // the new setup, so only the newest morph holds the player.
            int morph = ++currentMorph;
            if (interpolator != null)
            {
                interpolator.Stop();
                interpolator = null;
            }
            ReleasePlayer();
            if (stopsPlayer && gameController != null)
            {
                stoppedController = gameController;
                gameController.playerCanMove = false;
            }

            camera.MorphTargetPosition = targetPosition;
            camera.MorphTargetAngle = targetAngle;

            // With fadeIn 0.5, morphed 2 and fadeOut 0.5, the interpolation rises for 0.5 s, holds
            // at 1 for 2 s, and falls for 0.5 s before the player is released.
            Fade(camera, 1, fadeInTime, () =>
                Wait(morph, morphedTime, () =>
                    Fade(camera, 0, fadeOutTime, ReleasePlayer)));
        }

        private static void Fade(IMorphableCamera camera, float target, float time, Action done)
        {
            // A non-positive time sets the end value at once and continues synchronously, so a
            // chain of zero times finishes inside Morph.
            if (time <= 0)
            {
                camera.MorphTargetInterpolation = target;
                done();
                return;
            }
            // The fade starts from the camera's current interpolation, so a replacing morph
            // continues smoothly from wherever the last one left off.
            interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(camera.MorphTargetInterpolation, target, time, true,
                i => camera.MorphTargetInterpolation = i.Value,
                i =>
                {
                    // The field is cleared before done runs, because done may start the next fade,
                    // which assigns a new interpolator.
                    interpolator = null;
                    camera.MorphTargetInterpolation = target;
                    done();
                }, InterpolatorScales.Cosine);
        }

        private static void Wait(int morph, float time, Action done)
        {
            if (time <= 0)
            {
                done();
                return;
            }
            SceneManager.CurrentScene.DelayManager.Create(time, true, d =>
            {
                // A hold started by a replaced morph finds a newer number and stops the chain, so
                // it neither fades out nor releases the player.
                if (morph == currentMorph)
                {
                    done();
                }
            });
        }

        private static void ReleasePlayer()
        {
            if (stoppedController != null)
            {
                stoppedController.playerCanMove = true;
                stoppedController = null;
            }
        }
    }
}
