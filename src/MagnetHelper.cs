/*
 * Moves a HUD cursor between snap points ("magnets") from thumbstick input. Each SnapToMagnet call
 * has the builder callback refill the magnet list, picks the magnet whose enter attractor lies
 * closest in the stick direction, and decides, through several stopwatches, whether to stay on the
 * current magnet, jump, or unsnap. The position it returns is only meaningful when
 * isSnapTargetExists is true. A static Current instance, chosen by priority in Activate and
 * cleared by Disable, lets LastSnappedHudPoint report the snapped point globally. Two lists are
 * swapped on each rebuild so the previous frame's magnets remain available.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using System.Diagnostics;
using System.Linq;

namespace TE
{
    public class MagnetHelper
    {
        /// <summary>
        /// Replaced by Activate only when the caller's priority is strictly higher than the current
        /// one's; Disable sets it to null.
        /// </summary>
        public static MagnetHelper Current;

        /// <summary>
        /// Restarted on every snap from the main overload; measured against the computed hold time.
        /// </summary>
        private Stopwatch timerSinceSnapped = new Stopwatch();
        /// <summary>
        /// Not started in the constructor, so it reads 0 ms until ResetStickyness,
        /// ResetCursorPosition or a first snap restarts it.
        /// </summary>
        private Stopwatch timerSinceThumbstickSlam = new Stopwatch();
        /// <summary>
        /// Together with timerSinceInit, it makes SnapToMagnet pass the raw cursor through for 200
        /// ms after ResetCursorPosition.
        /// </summary>
        private Stopwatch timerSinceMouseReset = new Stopwatch();
        private Stopwatch timerSinceInit = new Stopwatch();

        private Vector2D lastSnapped;
        /// <summary>
        /// Stick direction at the moment of the last snap; the hold time scales with how closely
        /// the current stick or jump vector points the same way.
        /// </summary>
        private Vector2D stickyDirection = new Vector2D();
        /// <summary>
        /// FindMagnet ignores magnets whose enter attractor is this far away or farther.
        /// </summary>
        public float MaxSnapDistance = 700;

        public Magnet snappedMagnet;
        /// <summary>
        /// When set, the search starts from the snapped magnet's leave attractor instead of the
        /// cursor.
        /// </summary>
        bool isCursorAssociatedWithMagnet = false;
        public bool stuck = false;

        /// <summary>
        /// Hysteresis band: the stick magnitude must move more than 0.05 from the last recorded
        /// value before a press or release registers.
        /// </summary>
        const double thumbstickThresholdExtra = 0.05;
        float thumbstickThreshold = 0f;
        bool thumbstickThresholdLock = false;
        bool JustSlammed = false;

        public bool StrictlyStraigthAngles;
        public bool IsUnsnappingAllowed;

        Action magnetBuilder;
        Magnet defaultMagnet = null;

        /// <summary>
        /// Points at either magnetsA or magnetsB; ClearMagnets swaps the roles so prevMagnets holds
        /// the previous build.
        /// </summary>
        private List<Magnet> magnets;
        private List<Magnet> prevMagnets;
        private int priorityValue = -1;

        public bool Added;

        /// <summary>
        /// Field initializers, including magnetsA and magnetsB declared below, run before this
        /// body, so both list fields get non-null lists.
        /// </summary>
        public MagnetHelper(Action magnetBuilder, bool strictlyStraigthAngles, bool unsnap)
        {
            timerSinceSnapped.Start();
            timerSinceMouseReset.Start();
            timerSinceInit.Start();
            StrictlyStraigthAngles = strictlyStraigthAngles;
            IsUnsnappingAllowed = unsnap;
            this.magnetBuilder = magnetBuilder;
            magnets = magnetsA;
            prevMagnets = magnetsB;
        }

        public void SetDefault(Magnet mag)
        {
            defaultMagnet = mag;
        }

        List<Magnet> magnetsA = new List<Magnet>();
        List<Magnet> magnetsB = new List<Magnet>();
        private bool initialized;

        /// <summary>
        /// While the current helper is stuck, returns the last snap point; otherwise returns the
        /// mouse position converted to HUD space.
        /// </summary>
        public static Vector2D LastSnappedHudPoint()
        {
            MouseState ms = InputManager.GetMenuInput().MouseState;

            if (Current != null && Current.stuck)
                return Current.lastSnapped;

            return GraphicsManager.Camera.MouseToHudPoint(ms.Position);
        }

        public void Activate(int priority)
        {

            int currentPriority = -1;
            if (Current != null)
                currentPriority = Current.priorityValue;

            if (priority > currentPriority)
            {
                Current = this;
                priorityValue = priority;
            }
            
            // initialized is only set here; nothing else in the class reads it.
            if (!initialized)
            {
                initialized = true;
            }
        }
        public static void Disable()
        {
            if (Current != null)
            {
                // The list is rebuilt before priority drops to -1, so any later Activate with
                // priority 0 or more can take over.
                Current.RebuildList();
                Current.priorityValue = -1;
            }
            Current = null;
        }

        /// <summary>
        /// Overwrites all placement fields on the passed instance before adding it; adding the same
        /// instance twice makes it a candidate twice in FindMagnet.
        /// </summary>
        public void AddMagnetTo(Magnet magnet, Vector2D snapPosition, Vector2D attractorPositionEnter, Vector2D attractorPositionLeave, float strength, object obj, bool canSnapLeftAndRight = true)
        {
            Added = true;
            magnet.SnapPosition = snapPosition;
            magnet.AttractorPositionEnter = attractorPositionEnter;
            magnet.AttractorPositionLeave = attractorPositionLeave;
            magnet.Strength = strength;
            magnet.ParentObject = obj;
            magnet.CanSnapLeftAndRight = canSnapLeftAndRight;

            magnets.Add(magnet);
        }

        private void ClearMagnets()
        {
            // The swap must precede Clear, otherwise the previous build would be erased instead of
            // the list about to be refilled.
            if (object.ReferenceEquals(magnets, magnetsA))
            {
                magnets = magnetsB;
                prevMagnets = magnetsA;
            }
            else
            {
                magnets = magnetsA;
                prevMagnets = magnetsB;
            }
            magnets.Clear();
        }

        public void RebuildList()
        {
            Added = true;
            ClearMagnets();
            // The builder is expected to call AddMagnetTo, which now fills the freshly cleared
            // list.
            magnetBuilder();
        }

        private bool hasChanged()
        {
            // Order-sensitive comparison with default equality, so the same magnets in a different
            // order count as changed.
            return !Enumerable.SequenceEqual(magnets, prevMagnets);
        }

        /// <summary>
        /// Example: threshold 0, stick pushed to 0.9 → threshold 0.9, lock set, stickiness reset
        /// and JustSlammed true for this frame only; released to 0.02 → threshold clamps to 0 and
        /// the slam timer restarts.
        /// </summary>
        void updateThumbstickSlamThreshold(Vector2D thumbStickPosition)
        {
            JustSlammed = false;

            if (thumbStickPosition.Magnitude < thumbstickThreshold - thumbstickThresholdExtra)
            {
                thumbstickThreshold = thumbStickPosition.Magnitude;

                if (thumbstickThreshold < thumbstickThresholdExtra)
                    thumbstickThreshold = 0;

                if (thumbstickThresholdLock)
                {
                    timerSinceThumbstickSlam.Reset();
                    thumbstickThresholdLock = false;
                }
            }
            else if (thumbStickPosition.Magnitude > thumbstickThreshold + thumbstickThresholdExtra)
            {
                thumbstickThreshold = thumbStickPosition.Magnitude;

                if (thumbstickThreshold > 1 - thumbstickThresholdExtra)
                    thumbstickThreshold = 1;

                if (!thumbstickThresholdLock)
                {
                    ResetStickyness();
                    thumbstickThresholdLock = true;
                    JustSlammed = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the magnet list every call, so magnets must be re-added by the builder each
        /// frame.
        /// </summary>
        public Vector2D SnapToMagnet(Vector2D position, Vector2D thumbStickPosition, out bool isSnapTargetExists)
        {
            Vector2D originalThumbStickPosition = thumbStickPosition;
            RebuildList();

            position = GraphicsManager.Camera.MouseToHudPoint(position);

            updateThumbstickSlamThreshold(thumbStickPosition);

            // Cosine cutoff for FindMagnet: 0.7 accepts magnets within about 45.6° of the stick,
            // 0.2 within about 78.5° when straight angles are forced.
            float busyLimit = 0.7f;
            #region Snap thumbstick direction to 4 main directions if StrictlyStraightAngles option is turned on
            
            if (StrictlyStraigthAngles)
            {
                thumbStickPosition = snapThumbStickToMainDirections(thumbStickPosition);
                busyLimit = 0.2f;
            }
            #endregion
            #region Find closest matching magnet
            Magnet closestMagnet;
            Vector2D vectorToClosestMagnet;
            bool snapToCursor = false;
            if (isCursorAssociatedWithMagnet)
            {
                // The original stick is used here, so this overrides any four-way snap; horizontal
                // input becomes a zero vector, and FindMagnet then finds no match.
                if (!snappedMagnet.CanSnapLeftAndRight)
                    thumbStickPosition = snapThumbStickToUpDownDirections(originalThumbStickPosition);

                closestMagnet = FindMagnet(snappedMagnet.AttractorPositionLeave, thumbStickPosition, out isSnapTargetExists, busyLimit);
                // Only the match flag is kept; it lets unsnapping below keep following from the
                // snapped magnet.
                FindMagnet(snappedMagnet.SnapPosition, thumbStickPosition, out snapToCursor, busyLimit);
                // If nothing matched, closestMagnet is a blank Magnet and this vector is read only
                // when a target exists.
                vectorToClosestMagnet = closestMagnet.AttractorPositionEnter - snappedMagnet.AttractorPositionLeave;
            }
            else
            {
                closestMagnet = FindMagnet(position, thumbStickPosition, out isSnapTargetExists, busyLimit);
                vectorToClosestMagnet = closestMagnet.AttractorPositionEnter - position;
            }
            #endregion
            #region Calculate thresholds
            // Times in milliseconds: base hold of 400 ms, never below 10 ms.
            int unsnapThreshold = 400;
            int minAllowedTimeBeforeUnsnap = 10;
            float timerDecayFactor = 0.005f;

            float dotProductValue = 0f;
            float distanceExtra = 0f;
            float calculatedUnsnapThreshold = 0f;
            float nonlinearTimerDecay = 0f;

            if (stuck)
            {
                float dotProductExtraOld = thumbStickPosition * stickyDirection / (thumbStickPosition.Magnitude * stickyDirection.Magnitude);

                if (isSnapTargetExists)
                {
                    float dotProductValueOld = vectorToClosestMagnet * stickyDirection / (vectorToClosestMagnet.Magnitude * stickyDirection.Magnitude);
                    dotProductValue = Math.Max(dotProductValueOld, dotProductExtraOld);
                    // Farther jumps hold longer, e.g. a 100-unit jump gives 100/50 + 1 = 3.
                    distanceExtra = (vectorToClosestMagnet.Magnitude / 50) + 1;
                }
                else
                {
                    dotProductValue = dotProductExtraOld;
                    distanceExtra = 1;
                }
                // Hold decays with time since the last slam: 1.5 at 0 ms, 0.75 at 200 ms, 0.25 at
                // 1000 ms.
                nonlinearTimerDecay = 1.5f / (timerSinceThumbstickSlam.ElapsedMilliseconds * timerDecayFactor + 1);

                // Example: stick aligned with stickyDirection (cosine 1), 200 ms after a slam,
                // target 100 away: 400 × 1 × 0.75 × 3 = 900 ms.
                calculatedUnsnapThreshold = unsnapThreshold * dotProductValue * nonlinearTimerDecay * distanceExtra;
                calculatedUnsnapThreshold = Math.Max(calculatedUnsnapThreshold, minAllowedTimeBeforeUnsnap);
            }
            #endregion

            // A fresh slam this frame skips the hold so a deliberate push moves at once.
            if (stuck && timerSinceSnapped.ElapsedMilliseconds < calculatedUnsnapThreshold && !JustSlammed)
            {
                isSnapTargetExists = true;
                return snappedMagnet.SnapPosition;
            }

            if (stuck && !isSnapTargetExists)
            {
                // With nowhere to go, the snap is still held for 50 ms after a slam or 400 ms
                // after the last snap.
                if (timerSinceThumbstickSlam.ElapsedMilliseconds < 50 || timerSinceSnapped.ElapsedMilliseconds < 400)
                {
                    isSnapTargetExists = true;
                    return snappedMagnet.SnapPosition;
                }
            }
            // Both timers start together in the constructor, so this pass-through only triggers
            // after a later ResetCursorPosition.
            if (timerSinceMouseReset.ElapsedMilliseconds < Math.Min(200, timerSinceInit.ElapsedMilliseconds))
            {
                isSnapTargetExists = true;
                return position;
            }

            if (isSnapTargetExists)
            {
                isCursorAssociatedWithMagnet = true;
                // The slam timer restarts only when going from free to stuck, so chained jumps
                // keep decaying the hold.
                if (!stuck)
                    timerSinceThumbstickSlam.Restart();
                stuck = true;
                snappedMagnet = closestMagnet;
                timerSinceSnapped.Restart();
                stickyDirection = thumbStickPosition;
                lastSnapped = snappedMagnet.SnapPosition;

                return snappedMagnet.SnapPosition;
            }
            else
            {
                // Unsnapping returns the fixed point (200, 200) with the flag false; callers must
                // check the flag rather than use the point.
                if (IsUnsnappingAllowed)
                {
                    if (timerSinceThumbstickSlam.ElapsedMilliseconds > 0)
                    {
                        isCursorAssociatedWithMagnet = false;
                    }
                    //Inside situations of last snap being out of limits, we need a special case to support following with mouse if there is a magnet that we can check against
                    if (snapToCursor)
                    {
                        isCursorAssociatedWithMagnet = true;
                    }
                    stuck = false;
                    isSnapTargetExists = false;
                    return new Vector2D(200, 200);
                }
                else
                {
                    isSnapTargetExists = true;
                    // Without unsnapping the cursor always lands somewhere: the snapped magnet,
                    // then the default, then index 0, which the Count check keeps in range.
                    if (snappedMagnet != null)
                        return snappedMagnet.SnapPosition;
                    else if (magnets.Count > 0)

                    {
                        if (defaultMagnet == null)
                            return SnapToMagnet(0);
                        else
                            return SnapToMagnet(defaultMagnet);
                    }
                    else
                    {
                        isSnapTargetExists = false;
                        return new Vector2D(200, 200);
                    }
                }
            }
        }

        /// <summary>
        /// An out-of-range index falls through to the null case, which unsnaps or returns (200,
        /// 200).
        /// </summary>
        public Vector2D SnapToMagnet(int magnetnumber)
        {
            if (magnetnumber < magnets.Count)
            {
                return SnapToMagnet(magnets[magnetnumber]);
            }
            else
            {
                return SnapToMagnet((Magnet)null);
            }

        }
        /// <summary>
        /// Sets the snap directly without restarting timerSinceSnapped or updating stickyDirection,
        /// so the next main-overload hold is computed from the previous values.
        /// </summary>
        public Vector2D SnapToMagnet(Magnet mag)
        {
            // Cleared for input 0 even when mag is null.
            InputManager.GetInput(0).MousePriority = false;

            if (mag != null)
            {
                isCursorAssociatedWithMagnet = true;
               
                stuck = true;
                snappedMagnet = mag;
                lastSnapped = snappedMagnet.SnapPosition;
                
                return snappedMagnet.SnapPosition;
            }
            else
            {
                if (IsUnsnappingAllowed)
                {
                    isCursorAssociatedWithMagnet = false;
                    
                    stuck = false;
                    snappedMagnet = null;
                    return new Vector2D(200, 200);
                }
                else
                {
                    return new Vector2D(200, 200);
                }
            }

        }

        /// <summary>
        /// default value for evaluation limit is 0.7f, this value reflects the limit below which the thumbstick direction matches the vector to magnet closely enough.
        /// The lower the limit the more tolerance in the thumbstick direction there is, the calculcated vectors are the davantage of cursor position.
        /// Use with default = 0.7f value if you need more accurate realiance on the joystick position.
        /// </summary>
        public Magnet FindMagnet(Vector2D cursorPosition, Vector2D thumbstickDirection, out bool isMatchFound, float directionMatchLimit = 0.7f)
        {
            // With use_strength set, score is Strength / distance² when the direction cosine
            // exceeds the limit, else 0; the highest score above 1e-6 wins, and ties keep the
            // earlier magnet.
            bool use_strength = true;
            isMatchFound = false;
            // A blank Magnet is returned when nothing matches; callers must rely on isMatchFound.
            Magnet foundMagnet = new Magnet();
            float minAcceptableBusyness = 0.000001f;

            foreach (Magnet m in magnets)
            {
                Vector2D vectorToMagnet = m.AttractorPositionEnter - cursorPosition;
                // Holds the inverse distance, so squaring gives the 1/d² falloff.
                float distance = 1 / vectorToMagnet.Magnitude;
                // A zero stick gives 0/0, and NaN fails the limit test, so no magnet is found.
                float dotProduct = vectorToMagnet * thumbstickDirection / (vectorToMagnet.Magnitude * thumbstickDirection.Magnitude);
                float busyness;

                if (use_strength)
                {
                    if (dotProduct > directionMatchLimit)
                        busyness = distance * distance;
                    else
                        busyness = 0;
                }
                else
                    busyness = distance * distance * (dotProduct * dotProduct * dotProduct);

                busyness *= m.Strength;
                // Magnets 2 units or closer are skipped, so the magnet already under the cursor is
                // not chosen again; e.g. strength 1 at distance 100 scores 1e-4.
                if (busyness > minAcceptableBusyness && vectorToMagnet.Magnitude > 2 && vectorToMagnet.Magnitude < MaxSnapDistance)
                {
                    foundMagnet = m;
                    minAcceptableBusyness = busyness;
                    isMatchFound = true;
                }
            }

            return foundMagnet;
        }

        public void DebugDrawHud()
        {
            try
            {
                // Enter attractors are drawn white, leave attractors light blue and snap points
                // red.
                foreach (Magnet m in magnets)
                {
                    GraphicsManager.Core.DrawCircle(m.AttractorPositionEnter.ToVector3D(), 2, ColorF.White);
                    GraphicsManager.Core.DrawCircle(m.AttractorPositionLeave.ToVector3D(), 2, ColorF.LightBlue);
                    GraphicsManager.Core.DrawCircle(m.SnapPosition.ToVector3D(), 2, ColorF.Red);
                }
            }
            catch (InvalidOperationException e)
            {
                VariousExtensions.Handle(e);
            }
        }

        public void ResetStickyness()
        {
            // Elapsed time 0 gives the largest hold multiplier (1.5) and reopens the 50 ms hold
            // window.
            timerSinceThumbstickSlam.Restart();
        }

        public void ResetCursorPosition()
        {
            
            // Unsnaps and starts the 200 ms window during which SnapToMagnet returns the raw
            // cursor.
            stuck = false;
            isCursorAssociatedWithMagnet = false;
            timerSinceThumbstickSlam.Restart();
            timerSinceMouseReset.Restart();
        }

        public Vector2D snapThumbStickToMainDirections(Vector2D thumbstickPosition)
        {
            // Quarter turns; the angle is taken from 0 to 2 pi (Y points down, as on the screen).
            float extraFrame = MathHelper.Pi * 1 / 4;
            // Angle mapped into [0, 2π) then binned into quarter sectors centred on the axes, e.g.
            // -0.3 rad becomes 5.98, at least 7π/4, so it maps to 0.
            float angle = thumbstickPosition.Angle < 0 ? thumbstickPosition.Angle + 8 * extraFrame : thumbstickPosition.Angle;
            if (angle >= 7 * extraFrame || angle < 1 * extraFrame)
                thumbstickPosition.Angle = 0 * extraFrame;
            else if (angle >= 1 * extraFrame && angle < 3 * extraFrame)
                thumbstickPosition.Angle = 2 * extraFrame;
            else if (angle >= 3 * extraFrame && angle < 5 * extraFrame)
                thumbstickPosition.Angle = 4 * extraFrame;
            else if (angle >= 5 * extraFrame && angle < 7 * extraFrame)
                thumbstickPosition.Angle = 6 * extraFrame;

            return thumbstickPosition;
        }

        public Vector2D snapThumbStickToUpDownDirections(Vector2D thumbstickPosition)
        {
            float extraFrame = MathHelper.Pi * 1 / 4;
            float angle = thumbstickPosition.Angle < 0 ? thumbstickPosition.Angle + 8 * extraFrame : thumbstickPosition.Angle;
            // Sectors around 0 and π (horizontal) become a zero vector and reset stickiness; the
            // vertical sectors snap to π/2 or 3π/2.
            if (angle >= 7 * extraFrame || angle < 1 * extraFrame)
            {
                thumbstickPosition = new Vector2D(0, 0);
                ResetStickyness();
            }
            else if (angle >= 1 * extraFrame && angle < 3 * extraFrame)
                thumbstickPosition.Angle = 2 * extraFrame;
            else if (angle >= 3 * extraFrame && angle < 5 * extraFrame)
            {
                thumbstickPosition = new Vector2D(0, 0);
                ResetStickyness();
            }
            else if (angle >= 5 * extraFrame && angle < 7 * extraFrame)
                thumbstickPosition.Angle = 6 * extraFrame;
    
            return thumbstickPosition;
        }
    }
}
