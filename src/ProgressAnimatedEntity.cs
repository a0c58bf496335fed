/*
 * An entity that stores six keyframes of position, angle and scale and tweens between them when a
 * named progress key changes. While the level is being saved or edited, the transform properties
 * read from the keyframe arrays instead of the live transform. Saving always sees keyframe 0; the
 * editor sees the keyframe chosen by EditedAnimationKeyframe, and edits are written back into it.
 * At run time Init compiles two scripts, one giving the target keyframe and one the duration, then
 * either tweens to the scripted keyframe or snaps to keyframe 0. OnProgressChanged reruns both
 * scripts on matching events, so Init must run first.
 */
using System;
using AdvanceMath;
using System.ComponentModel;
using System.Reflection;

namespace TE
{
    [System.ComponentModel.TypeConverterAttribute(typeof(TE.PropertySorter))]
    [Obfuscation(Feature = "properties renaming")]
    public class ProgressAnimatedEntity : Entity, IProgressChangeListener, IInitializable, IDontFlipXOnEditor
    {
        /// <summary>
        /// Length of every keyframe array. Valid indexes are 0 to 5, and both index clamps use this
        /// value minus one.
        /// </summary>
        const byte ANIMATION_KEYFRAMECOUNT = 6;

        /// <summary>
        /// The tween currently running, if any. Starting a new tween stops the old one first, and
        /// the completion callback clears this field.
        /// </summary>
        private Interpolator animationInterpolator;
        /// <summary>
        /// Both scripts are created in Init, and only when IsAnimated is true. GetAnimationNum and
        /// OnProgressChanged rely on them afterwards.
        /// </summary>
        private ScriptInstance animationNumScript;
        private ScriptInstance animationDurationScript;
        private bool isAnimated;
        /// <summary>
        /// Index of the keyframe the editor shows. The EditedAnimationKeyframe setter keeps it
        /// between 0 and 5.
        /// </summary>
        private byte editedAnimationKeyframe;
        /// <summary>
        /// The three arrays are allocated together and share indexes, so entry i of each forms
        /// keyframe i. Only the Z component of the angles is ever applied by this class.
        /// </summary>
        private Vector3D[] animationPositions;
        private Vector3D[] animationAngles;
        private Vector2D[] animationScales;

        /// <summary>
        /// Returns null whenever IsAnimated is false, even if the array was allocated earlier. The
        /// setter always stores the given array. If it runs before IsAnimated is enabled, the
        /// seeding in IsAnimated is skipped.
        /// </summary>
        [Browsable(false)]
        [Editable("aP")]
        public Vector3D[] AnimationPositions
        {
            get
            {
                if (IsAnimated == false)
                {
                    return null;
                }
                return this.animationPositions;
            }
            set
            {
                this.animationPositions = value;
            }
        }
        /// <summary>
        /// Same rule as AnimationPositions: null while not animated, stored unconditionally.
        /// </summary>
        [Browsable(false)]
        [Editable("aA")]
        public Vector3D[] AnimationAngles
        {
            get
            {
                if (IsAnimated == false)
                {
                    return null;
                }
                return this.animationAngles;
            }
            set
            {
                this.animationAngles = value;
            }
        }
        /// <summary>
        /// Same rule again, for the Vector2D scale keyframes.
        /// </summary>
        [Browsable(false)]
        [Editable("aS")]
        public Vector2D[] AnimationScales
        {
            get
            {
                if (IsAnimated == false)
                {
                    return null;
                }
                return this.animationScales;
            }
            set
            {
                this.animationScales = value;
            }
        }

        /// <summary>
        /// Both constructors set the same defaults. The two script source objects must exist before
        /// the ScriptSourceCode properties are touched, since those forward to their Text.
        /// </summary>
        public ProgressAnimatedEntity()
            : base()
        {
            this.AnimationDurationScriptSrc = new ScriptSourceCode();
            this.AnimationNumScriptSrc = new ScriptSourceCode();
            this.AnimationProgressKey = "";
            this.UsesGameTime = true;
        }
        /// <summary>
        /// Passes manageEntity on to Entity, then sets the same defaults as the parameterless
        /// constructor.
        /// </summary>
        public ProgressAnimatedEntity(bool manageEntity)
            : base(manageEntity)
        {
            this.AnimationDurationScriptSrc = new ScriptSourceCode();
            this.AnimationNumScriptSrc = new ScriptSourceCode();
            this.AnimationProgressKey = "";
            this.UsesGameTime = true;
        }

        #region Transformation
        [Browsable(false)]
        public override Vector3D Position
        {
            get
            {
                // While animated, saving reads keyframe 0 and editing reads the edited keyframe.
                // Saving wins when both flags are set, so keyframe 0 is returned during a save
                // even in the editor. Otherwise the live base value is returned.
                if (this.isAnimated == true)
                {
                    if (LevelFile.CurrentlySavingLevelToFromFile || Globals.editingInEditor)
                    {
                        int key = LevelFile.CurrentlySavingLevelToFromFile ? 0 : this.editedAnimationKeyframe;
                        return this.animationPositions[key];
                    }
                }

                return base.Position;
            }
            set
            {
                // The live transform is always updated. Only while editing and not saving is the
                // value also copied into the edited keyframe, so moving the entity in the editor
                // moves that keyframe.
                base.Position = value;

                if (this.isAnimated == true)
                {
                    if (Globals.editingInEditor && !LevelFile.CurrentlySavingLevelToFromFile)
                    {
                        this.animationPositions[this.EditedAnimationKeyframe] = value;
                    }
                }
            }
        }
        /// <summary>
        /// Same read and write rules as Position, applied to the X component only. The Y, Z, angle
        /// and scale properties below repeat this pattern on their own component.
        /// </summary>
        [Editable("x", DefaultValue = 0.0f)]
        [Category("-Transformation")]
        [Description("The entity's position in the X-axis in the game world")]
        [DisplayName("Position X")]
        [PropertyOrder(0)]
        public override float XPosition
        {
            get
            {
                if (this.isAnimated == true)
                {
                    if (LevelFile.CurrentlySavingLevelToFromFile || Globals.editingInEditor)
                    {
                        // Example: editing with keyframe 3 selected returns
                        // animationPositions[3].X; during a save it returns
                        // animationPositions[0].X.
                        int key = LevelFile.CurrentlySavingLevelToFromFile ? 0 : this.editedAnimationKeyframe;
                        return this.animationPositions[key].X;
                    }
                }

                return base.XPosition;
            }
            set
            {
                base.XPosition = value;

                if (this.isAnimated == true)
                {
                    if (Globals.editingInEditor && !LevelFile.CurrentlySavingLevelToFromFile)
                    {
                        // Writes only the X component, leaving that keyframe's Y and Z unchanged.
                        animationPositions[EditedAnimationKeyframe].X = value;
                    }
                }
            }
        }
        [Editable("y", DefaultValue = 0.0f)]
        [Category("-Transformation")]
        [Description("The entity's position in the Y-axis in the game world")]
        [DisplayName("Position Y")]
        [PropertyOrder(1)]
        public override float YPosition
        {
            get
            {
                if (this.isAnimated == true)
                {
                    if (LevelFile.CurrentlySavingLevelToFromFile || Globals.editingInEditor)
                    {
                        int key = LevelFile.CurrentlySavingLevelToFromFile ? 0 : this.editedAnimationKeyframe;
                        return this.animationPositions[key].Y;
                    }
                }

                return base.YPosition;
            }
            set
            {
                base.YPosition = value;

                if (this.isAnimated == true)
                {
                    if (Globals.editingInEditor && !LevelFile.CurrentlySavingLevelToFromFile)
                    {
                        animationPositions[EditedAnimationKeyframe].Y = value;
                    }
                }
            }
        }
        [Editable("z", DefaultValue = 0.0f)]
        [Category("-Transformation")]
        [Description("The entity's position in the Z-axis in the game world")]
        [DisplayName("Position Z")]
        [PropertyOrder(2)]
        public override float ZPosition
        {
            get
            {
                if (this.isAnimated == true)
                {
                    if (LevelFile.CurrentlySavingLevelToFromFile || Globals.editingInEditor)
                    {
                        int key = LevelFile.CurrentlySavingLevelToFromFile ? 0 : this.editedAnimationKeyframe;
                        return this.animationPositions[key].Z;
                    }
                }

                return base.ZPosition;
            }
            set
            {
                base.ZPosition = value;

                if (this.isAnimated == true)
                {
                    if (Globals.editingInEditor && !LevelFile.CurrentlySavingLevelToFromFile)
                    {
                        animationPositions[EditedAnimationKeyframe].Z = value;
                    }
                }
            }
        }
        /// <summary>
        /// Angle keyframes are read and written here only through their Z component.
        /// </summary>
        [DisplayName("Angle")]
        [Editable("za", DefaultValue = 0.0f)]
        [Description("The entity's rotation around the game worlds Z-axis in degrees.")]
        [Category("-Transformation")]
        [PropertyOrder(3)]
        public override float ZAngle
        {
            get
            {
                if (this.isAnimated == true)
                {
                    if (LevelFile.CurrentlySavingLevelToFromFile || Globals.editingInEditor)
                    {
                        int key = LevelFile.CurrentlySavingLevelToFromFile ? 0 : this.editedAnimationKeyframe;
                        return this.animationAngles[key].Z;
                    }
                }

                return base.ZAngle;
            }
            set
            {
                base.ZAngle = value;

                if (this.isAnimated == true)
                {
                    if (Globals.editingInEditor && !LevelFile.CurrentlySavingLevelToFromFile)
                    {
                        animationAngles[EditedAnimationKeyframe].Z = value;
                    }
                }
            }
        }
        /// <summary>
        /// Scale keyframes are Vector2D, so only X and Y exist; this property and YScale feed
        /// animationScales.
        /// </summary>
        [DisplayName("Scale X")]
        [Editable("xs", DefaultValue = 1.0f, Info = "The entity's scale in it's own X-axis.")]
        [Category("-Transformation")]
        [PropertyOrder(4)]
        public override float XScale
        {
            get
            {
                if (this.isAnimated == true)
                {
                    if (LevelFile.CurrentlySavingLevelToFromFile || Globals.editingInEditor)
                    {
                        int key = LevelFile.CurrentlySavingLevelToFromFile ? 0 : this.editedAnimationKeyframe;
                        return this.animationScales[key].X;
                    }
                }

                return base.XScale;
            }
            set
            {
                base.XScale = value;

                if (this.isAnimated == true)
                {
                    if (Globals.editingInEditor && !LevelFile.CurrentlySavingLevelToFromFile)
                    {
                        animationScales[EditedAnimationKeyframe].X = value;
                    }
                }
            }
        }
        [DisplayName("Scale Y")]
        [Editable("ys", DefaultValue = 1.0f, Info = "The entity's scale in it's own Y-axis.")]
        [Category("-Transformation")]
        [PropertyOrder(5)]
        public override float YScale
        {
            get
            {
                if (this.isAnimated == true)
                {
                    if (LevelFile.CurrentlySavingLevelToFromFile || Globals.editingInEditor)
                    {
                        int key = LevelFile.CurrentlySavingLevelToFromFile ? 0 : this.editedAnimationKeyframe;
                        return this.animationScales[key].Y;
                    }
                }

                return base.YScale;
            }
            set
            {
                base.YScale = value;

                if (this.isAnimated == true)
                {
                    if (Globals.editingInEditor && !LevelFile.CurrentlySavingLevelToFromFile)
                    {
                        animationScales[EditedAnimationKeyframe].Y = value;
                    }
                }
            }
        }
        #endregion

        #region Animation

        #region Simple

        [Editable("IsAnimated", DefaultValue = false)]
        [PropertyOrder(0)]
        [Category("Animation")]
        public bool IsAnimated
        {
            get
            {
                return isAnimated;
            }
            set
            {
                // The arrays are created and seeded only the first time. Turning animation off
                // keeps them, and turning it back on reuses the old keyframes without reseeding.
                if(value && this.animationPositions == null)
                {
                    this.animationPositions = new Vector3D[ANIMATION_KEYFRAMECOUNT];
                    this.animationAngles = new Vector3D[ANIMATION_KEYFRAMECOUNT];
                    this.animationScales = new Vector2D[ANIMATION_KEYFRAMECOUNT];

                    for (int i = 0; i < ANIMATION_KEYFRAMECOUNT; i++)
                    {
                        // Seeds all six keyframes with the current pose. isAnimated is still false
                        // here, so Position reads the live base value rather than the new, empty
                        // array. Setting the flag before this loop would make the editor read the
                        // unfilled keyframes.
                        animationPositions[i] = Position;
                        animationScales[i] = Scale;
                        animationAngles[i] = Angle;
                    }
                }
                isAnimated = value;
            }
        }

        [Editable("EditedAnimationKeyframe", IsNotSerialized = true)]
        [PropertyOrder(1)]
        [Category("Animation")]
        public byte EditedAnimationKeyframe
        {
            get
            {
                return editedAnimationKeyframe;
            }
            set
            {
                // Outside the editor the setter ignores every assignment.
                if (Globals.editingInEditor)
                {
                    // Limits the index to 0 to 5, so 9 becomes 5.
                    value = (byte)(Matf.ClampToRange(value, 0, ANIMATION_KEYFRAMECOUNT - 1));
                    byte previousKeyFrame = editedAnimationKeyframe;

                    if (isAnimated)
                    {
                        // When leaving keyframe 0, the current Position, Scale and Angle are
                        // stored into keyframe 0 before switching.
                        if (previousKeyFrame == 0 && value != 0)
                        {
                            int i = 0;
                            animationPositions[i] = Position;
                            animationScales[i] = Scale;
                            animationAngles[i] = Angle;
                        }
                    }

                    // When not animated, the clamped value is dropped and the stored index does
                    // not change.
                    if(isAnimated)
                    {
                        editedAnimationKeyframe = value;

                        Vector3D newPos = animationPositions[editedAnimationKeyframe];
                        Vector2D newScale = animationScales[editedAnimationKeyframe];

                        // Pushing the new keyframe through the property setters updates the live
                        // transform. Because editing is on, each setter also writes the same value
                        // back into that keyframe.
                        XPosition = newPos.X;
                        YPosition = newPos.Y;
                        ZPosition = newPos.Z;

                        XScale = newScale.X;
                        YScale = newScale.Y;

                        ZAngle = animationAngles[editedAnimationKeyframe].Z;
                    }
                    

                    // Starts a linear tween to the same keyframe with a duration of 1/1000, which
                    // also stops any tween still running.
                    if (isAnimated)
                        InterpolateToKeyframe(editedAnimationKeyframe, 1F / 1000F, InterpolatorScales.Linear);
                }
            }
        }

        /// <summary>
        /// Matched against each progress event's Key with string.Equals, an ordinal, case-sensitive
        /// comparison. The empty default matches only an empty key.
        /// </summary>
        [Editable("AnimationProgressKey", DefaultValue = "")]
        [PropertyOrder(2)]
        [Category("Animation")]
        public string AnimationProgressKey { get; set; }

        /// <summary>
        /// Turned into an easing delegate by InterpolatorScales.GetScaleDelegate for run-time
        /// tweens; editor tweens always use Linear.
        /// </summary>
        [Editable("InterpolationType", DefaultValue = InterpolatorScale.Linear)]
        [PropertyOrder(3)]
        [Category("Animation")]
        public InterpolatorScale InterpolationType { get; set; }

        [PropertyOrder(4)]
        [Editable("AnimationNumScriptSourceCode", IsNotSerialized = true)]
        [Category("Animation")]
        [EditorAttribute(
            "System.ComponentModel.Design.MultilineStringEditor, " +
            "System.Design, Version=2.0.0.0, Culture=neutral, " +
            "PublicKeyToken=b03f5f7f11d50a3a",
            typeof(System.Drawing.Design.UITypeEditor))]
        public string AnimationNumScriptSourceCode
        {
            // Forwards to AnimationNumScriptSrc.Text. Init compiles this text, and its result
            // picks the target keyframe in GetAnimationNum.
            get
            {
                return AnimationNumScriptSrc.Text;
            }
            set
            {
                AnimationNumScriptSrc.Text = value;
            }
        }
        [PropertyOrder(5)]
        [Editable("AnimationDurationScriptSourceCode", IsNotSerialized = true)]
        [Category("Animation")]
        [EditorAttribute(
            "System.ComponentModel.Design.MultilineStringEditor, " +
            "System.Design, Version=2.0.0.0, Culture=neutral, " +
            "PublicKeyToken=b03f5f7f11d50a3a",
            typeof(System.Drawing.Design.UITypeEditor))]
        public string AnimationDurationScriptSourceCode
        {
            // Forwards to AnimationDurationScriptSrc.Text. OnProgressChanged uses its float result
            // as the tween duration, while Init uses 1/1000 instead.
            get
            {
                return AnimationDurationScriptSrc.Text;
            }
            set
            {
                AnimationDurationScriptSrc.Text = value;
            }
        }

        /// <summary>
        /// Passed to the interpolator manager for every tween; both constructors default it to
        /// true.
        /// </summary>
        [PropertyOrder(6)]
        [Editable("UsesGameTime", DefaultValue = true)]
        [Category("Animation")]
        public bool UsesGameTime { get;  set; }

        #endregion

        #region Advanced

        /// <summary>
        /// Holds the source that AnimationNumScriptSourceCode reads and writes. Setting it to null
        /// makes that property throw NullReferenceException.
        /// </summary>
        [Browsable(false)]
        [Editable("AnimationNumScriptSrc", DefaultValue = "")]
        public ScriptSourceCode AnimationNumScriptSrc
        {
            get;
            set;
        }

        [Browsable(false)]
        [Editable("AnimationDurationScriptSrc", DefaultValue = "")]
        public ScriptSourceCode AnimationDurationScriptSrc
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Starts a single tween from the current pose to the given keyframe. Start values are
        /// captured once, before the tween runs, so each step interpolates between fixed endpoints
        /// rather than compounding.
        /// </summary>
        void InterpolateToKeyframe(int keyframe, float duration, InterpolatorScaleDelegate interpolator)
        {
            // Stopping the old tween first keeps two tweens from writing the transform at once.
            if (animationInterpolator != null)
            {
                animationInterpolator.Stop();
                animationInterpolator = null;
            }
            Vector3D posCurrent = Position;
            Vector3D angleCurrent = Angle;
            Vector2D scaleCurrent = Scale;

            Vector3D posTarget;
            Vector3D angleTarget;
            Vector2D scaleTarget;

            // Without keyframe arrays the target equals the start, so the tween just holds the
            // pose.
            if (this.animationPositions == null)
            {
                posTarget = Position;
                angleTarget = Angle;
                scaleTarget = Scale;
            }
            else
            {
                posTarget = this.animationPositions[keyframe];
                angleTarget = this.animationAngles[keyframe];
                scaleTarget = this.animationScales[keyframe];
            }

            // The interpolator runs its value from 0 to 1 over duration, shaped by the
            // interpolator delegate. The first callback applies each step, and the second clears
            // animationInterpolator when the tween finishes.
            animationInterpolator = SceneManager.CurrentScene.InterpolatorManager.Create(
                0f,
                1f,
                duration,
                UsesGameTime,
                new Action<Interpolator>((i) =>
                {
                    // Each step writes through the property setters, so in the editor the
                    // intermediate values are also stored into the edited keyframe.
                    float pct = i.Value;
                    XPosition = Matf.LinearInterpolate(posCurrent.X, posTarget.X, pct);
                    YPosition = Matf.LinearInterpolate(posCurrent.Y, posTarget.Y, pct);
                    ZPosition = Matf.LinearInterpolate(posCurrent.Z, posTarget.Z, pct);

                    ZAngle = Matf.LinearInterpolate(angleCurrent.Z, angleTarget.Z, pct);

                    XScale = Matf.LinearInterpolate(scaleCurrent.X, scaleTarget.X, pct);
                    YScale = Matf.LinearInterpolate(scaleCurrent.Y, scaleTarget.Y, pct);
                }),
                new Action<Interpolator>((i) =>
                {
                    animationInterpolator = null;
                }),
                interpolator
            );
        }

        int GetAnimationNum()
        {
            // Requires animationNumScript from Init. The result is read as a double and converted
            // with Convert.ToInt32, which rounds to nearest with halves going to even: 2.5 gives 2
            // and 3.6 gives 4. The clamp then keeps the result in 0 to 5, so -1 gives 0.
            int num = Convert.ToInt32(animationNumScript.Execute(typeof(double)));
            num = Matf.ClampToRange(num, 0, ANIMATION_KEYFRAMECOUNT - 1);

            return num;
        }

        #endregion

        #region IProgressChangeListener Members

        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            // Reacts only when animated and the event's key equals AnimationProgressKey.
            if (isAnimated && string.Equals(changeEvent.Key, AnimationProgressKey))
            {
                // Only an event with Existed true and IsRemoved false starts a tween. Both scripts
                // are rerun on every such event: one for the keyframe, one for the duration.
                if (changeEvent.Existed && !changeEvent.IsRemoved)
                {
                    InterpolatorScaleDelegate interpEq = InterpolatorScales.GetScaleDelegate(this.InterpolationType);

                    int num = this.GetAnimationNum();
                    float duration = this.animationDurationScript.Execute<float>();
                    InterpolateToKeyframe(num, duration, interpEq);
                }
            }
        }

        #endregion

        #region IInitializable Members

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // Entities that are not animated do nothing here, which also leaves both scripts
            // unset.
            if (this.isAnimated)
            {
                this.animationNumScript = ScriptInstance.TryCreateScript(AnimationNumScriptSourceCode);
                this.animationDurationScript = ScriptInstance.TryCreateScript(AnimationDurationScriptSourceCode);

                // If the current profile reports the key as available, the entity tweens almost at
                // once to the scripted keyframe with the chosen easing. Otherwise it snaps to
                // keyframe 0.
                if (ProfileManager.CurrentProfile.IsProgressKeyAvailable(AnimationProgressKey))
                {
                    InterpolatorScaleDelegate interpEq = InterpolatorScales.GetScaleDelegate(this.InterpolationType);
                    int num = this.GetAnimationNum();
                    InterpolateToKeyframe(num, 1f / 1000f, interpEq);
                }
                else
                {
                    // Outside the editor the Position and ZAngle setters change only the live
                    // transform and leave the keyframes untouched.
                    this.Position = this.animationPositions[0];
                    this.Scale = this.animationScales[0];
                    this.ZAngle = this.animationAngles[0].Z;
                }
            }
        }

        #endregion




        public void OnFlipXScale()
        {
            // Keyframes other than the edited one are negated directly. The edited one goes
            // through the XPosition and XScale setters, which in the editor negate both the live
            // value and that keyframe. So in the editor each keyframe's X position and X scale are
            // negated once.
            if (animationPositions != null)
            {
                int len = animationPositions.Length;

                for(int i = 0; i < len; i++)
                {
                    if(i != editedAnimationKeyframe)
                    {
                        animationAngles[i].Z *= -1;
                        animationPositions[i].X *= -1;
                        animationScales[i].X *= -1;
                    }
                    else
                    {
                        XPosition *= -1;
                        XScale *= -1;
                    }
                }
            }
            else
            {
                // Without keyframe arrays, only the live X position and X scale are negated.
                XPosition *= -1;
                XScale *= -1;
            }
        }

        public bool IsXPosFlipped
        {
            // Always reports false.
            get { return false; }
        }
    }
}
