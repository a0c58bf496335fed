using System;
using System.Linq;

namespace TE
{
    /// <summary>
    /// Generic lowlevel class for handling interpolation (animation/tweening) for floats.
    /// </summary>
    /// Use the InterpolationManager to to simplify the handling of Interpolator's.
    /// Interpolators interpolate numeric values given in constructor, or reset().
    /// - You can choose if you wish the Interpolator update query to use gameTime or realTime as the time reference.
    /// - Call Reset to reuse an existing Interpolator for something else
    /// - Length defines how long the Interpolator will last.
    /// - StepFunc is the function called on every step
    /// - CompletedFunc is called when length is reached.
    /// - InterpolatorScales delegates control the rate of interpolation and what kind of scale/curve is used to
    ///   perform the stepping.
    /// - You can invalidate an Interpolator with Stop() which cancels it without calling associated endfunc, or use ForceFinish()
    ///   that will finish it immediately but still pass the finishing event to endfunc.
    /// - Interpolator has a 'Tag' field which you can use to carry any object along with the interpolator. It's set to null when
    ///   the Interpolator ends.
    public sealed class Interpolator
    {
        bool usesGametime;
        bool valid = false;

        float progress = 0;
        float start;
        float end;
        float range; //cache
        float speed; //cache

        float value;
        
        /// <summary>
        /// the scale method for interpolation
        /// </summary>
        private InterpolatorScaleDelegate scale;

        /// <summary>
        /// the function of the step method of the interpolator
        /// </summary>
        private Action<Interpolator> step;

        /// <summary>
        /// the function of the completed method of the interpolator
        /// </summary>
        private Action<Interpolator> completed;

        /// <summary>
        /// if valid it still has to finish
        /// </summary>
        public bool IsActive
        {
            get { return valid; }
        }

        /// <summary>
        /// The current progress from 0.0 to 1.0
        /// </summary>
        public float Progress
        {
            get { return progress; }
        }

        /// <summary>
        /// the start value
        /// </summary>
        public float Start
        {
            get { return start; }
        }

        /// <summary>
        /// the end value
        /// </summary>
        public float End
        {
            get { return end; }
        }

        /// <summary>
        /// the value between start and end for the current progress
        /// </summary>
        public float Value
        {
            get
            {
                return value;
            }
        }

        /// <summary>
        /// an object can be tagged to a interpolator. <br>
        /// It's set to null when the Interpolator ends. <br>
        /// </summary>
        public object Tag { get; set; }

        internal Interpolator() {}

        public Interpolator(float startValue, float endValue, bool usesGameTime, Action<Interpolator> step, Action<Interpolator> completed)
            : this(startValue, endValue, 1, usesGameTime, InterpolatorScales.Linear, step, completed) {}

        public Interpolator(float startValue, float endValue, float interpolationLength, bool usesGameTime, Action<Interpolator> step, Action<Interpolator> completed)
            : this(startValue, endValue, interpolationLength, usesGameTime, InterpolatorScales.Linear, step, completed) { }

        public Interpolator(float startValue, float endValue, float interpolationLength, bool usesGameTime, InterpolatorScaleDelegate scale, Action<Interpolator> step, Action<Interpolator> completed)
        {
            Reset(startValue, endValue, interpolationLength, usesGameTime, scale, step, completed);
        }

        /// <summary>
        /// Stops the interpolator. <br>
        /// The interpolator is invalidated so it never ends or calls its step or completed function. <br>
        /// </summary>
        public void Stop()
        {
            valid = false;
        }

        /// <summary>
        /// Forces the interpolator to finish, which calls the step method and then its completed method.
        /// </summary>
        public void ForceFinish()
        {
            if (valid)
            {
                valid = false;
                progress = 1;
                var prog = scale(progress);
                value = start + range * prog;
                if (step != null) step(this);

                if (completed != null) 
                {
                    completed(this);
                }
            }
        }

        /// <summary>
        /// Properly resets an interpolator to it's default state.
        /// </summary>
        /// <param name="s">the start value for interpolation</param>
        /// <param name="e">the end value</param>
        /// <param name="l">the length which the interpolator should take to interpolate from start to end</param>
        /// <param name="usesGametime">if true the interpolation depends on gametime, otherwise on the real time</param>
        /// <param name="scaleFunc">the scale type used for interpolation</param>
        /// <param name="stepFunc">the function called each update step</param>
        /// <param name="completedFunc">the function called on completation</param>
        internal void Reset(float s, float e, float l, bool usesGametime, InterpolatorScaleDelegate scaleFunc, Action<Interpolator> stepFunc, Action<Interpolator> completedFunc)
        {
            if (l <= 0) //if length is invalid fix it 
            {
                Log.Write("Interpolator length must be greater than zero. Using default length.", DebugLevel.Warning);
                l = 1;
            }
            if(scaleFunc == null) 
            {
                Log.Write("Interpolator scalefunc can't be null. Using default scale.", DebugLevel.Warning);
                scaleFunc = InterpolatorScales.Linear;
            }
            
            this.valid = true;
            this.progress = 0;

            this.start = s;
            this.end = e;

            this.range = e - s;
            this.speed = 1 / l;

            this.scale = scaleFunc;

            this.step = stepFunc;

            this.completed = completedFunc;
            this.usesGametime = usesGametime;
        }

        /// <summary>
        /// Has to be called every frame, when the interpolator is initialized with a default constructor.
        /// </summary>
        /// <param name="realDeltatime"></param>
        /// <param name="deltatime"></param>
        public void Update(float realDeltatime, float deltatime)
        {
            if (valid)
            {
                if (usesGametime)
                {
                    progress = Math.Min(progress + speed * deltatime, 1);
                }
                else
                {
                    progress = Math.Min(progress + speed * realDeltatime, 1);
                }
                var prog = scale(progress);
                value = start + range * prog;

                if (step != null) step(this);

                //endcondition
                if (progress == 1)
                {
                    valid = false;

                    if (completed != null)
                    {
                        completed(this);
                    }

                    //clear useless references
                    Tag = null;
                    scale = null;
                    step = null;
                    completed = null;
                }
            }
        }
    }
}
