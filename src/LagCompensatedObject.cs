/*
 * Keeps previous, current and rendered states for a networked object and blends them into the
 * state to draw. Remote objects step the current state and, while interpolation remains, the
 * previous one, then blend by currentStateInterpolation. UpdateBasedOnRemoteState stores the last
 * rendered state as previous and copies received values into current.
 */
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Basic object position lag processing/conpensation class for multiplayer games.    
    /// </summary>
    public class LagCompensatedObject
    {
        internal LagCompensatedObject()
        {
            statePrev = new LagCompensatedObjectState();
            stateCurrent = new LagCompensatedObjectState();
            stateRendered = new LagCompensatedObjectState();
        }

        WeightedLowPassFilter lagtimeLowPass = new WeightedLowPassFilter(60, 1f / 120);

        LagCompensatedObjectState statePrev, stateCurrent, stateRendered;

        float currentStateInterpolation;

        /// <summary>
        /// State which definitely will be drawn next frame for interpolating objects in the game.
        /// </summary>
        public LagCompensatedObjectState RenderedState { get { return stateRendered; } }

        /// <summary>
        /// Update player state by local input.
        /// </summary>
        /// <param name="timestep">One step between fixed updates.</param>        
        internal void UpdateLocalState(float timestep)
        {
            UpdateState(stateCurrent);
        }

        /// <summary>
        /// Update or predict player state based on remote, delayed player
        /// </summary>
        /// <param name="framesBetweenPackets">Amount of fixed updates between when two consecutive packets are received</param>
        internal void UpdateRemoteState(int framesBetweenPackets)
        {
            // The blend weight falls by 1/framesBetweenPackets each fixed update, clamped at 0.
            // Example: 4 frames from 0.5 gives 0.25, then 0; with 0 frames the step is infinite
            // and the weight drops straight to 0.
            float wilma = 1f / framesBetweenPackets;
            currentStateInterpolation -= wilma;
            if (currentStateInterpolation < 0f) currentStateInterpolation = 0f;

            UpdateState(stateCurrent);
            
            if (currentStateInterpolation > 0f)
            {
                UpdateState(statePrev);
            }

            // The weight is applied toward the previous state, so at 0 only the current state
            // remains.
            stateRendered.position = Matf.LinearInterpolate(stateCurrent.position, statePrev.position, currentStateInterpolation);
            stateRendered.angle = Matf.LinearInterpolate(stateCurrent.angle, statePrev.angle, currentStateInterpolation);
        }

        
        /// <summary>
        /// Use when object receives information about itself to critical point.
        /// </summary>
        internal void UpdateBasedOnRemoteState(LagCompensatedObjectState state, float gameTime, float latency)
        {
            // Blending restarts from what was last drawn rather than the last received state, so
            // no jump shows.
            statePrev.position = stateRendered.position;
            statePrev.angle = stateRendered.angle;
            statePrev.velocity = stateRendered.velocity;
            statePrev.acceleration = stateRendered.acceleration;
            currentStateInterpolation = 1f;

            stateCurrent.position = state.position;
            stateCurrent.angle = state.angle;
            stateCurrent.velocity = state.velocity;
            stateCurrent.acceleration = state.acceleration;
        }

        /// <summary>
        /// Example: stepAlpha 0.25 draws 25% of the current state and 75% of the previous.
        /// </summary>
        internal void UpdateInterpolatedTransformation(float stepAlpha)
        {
            float inv = 1f - stepAlpha;
            stateRendered.position = stateCurrent.position * stepAlpha + statePrev.position * inv;
            stateRendered.angle = stateCurrent.angle * stepAlpha + statePrev.angle * inv;
        }

        private void ApplyPrediction(float gameTime, float latency, float packetSendTime)
        {
            // The time since the packet was sent is smoothed; only its deviation from the average
            // adjusts latency, which is then consumed in 1/120 s steps. Example: latency 0.03 runs
            // three steps, leaving 0.005.
            float elapsedTime = gameTime - packetSendTime;
            lagtimeLowPass.AddValue(elapsedTime, 1 / 120f);

            float adjusterAgainstLowPass = elapsedTime - lagtimeLowPass.Value;

            latency += adjusterAgainstLowPass;

            while (latency >= 1 / 120f)
            {                
                UpdateState(stateCurrent);
                latency -= 1 / 120f;
            }
        }

        private void UpdateState(LagCompensatedObjectState state)
        {
        }
    }
}
