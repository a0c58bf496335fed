/*
 * Ties a game entity to a 2D physics body from PhysicsManager.Core. A constructor builds a circle,
 * rectangle or polygon body, and each active Update then copies the body's interpolated position
 * and angle onto the entity. In the editor, EditorUpdate rebuilds the body every tick from the
 * stored shape data and current scale, and the next Update writes the entity's position and angle
 * into the body instead. Once an audio material is set, the instance listens to the global contact
 * notifiers, plays hard, mid or low impact sounds chosen by impact speed, and drives a looping
 * roll sound from angular velocity and a contact count.
 */
using System;
using System.Reflection;
using AdvanceMath;

namespace TE

{
    [Obfuscation(Feature = "properties renaming")]
    public class Physicalized : Entity, IDontFlipXOnEditor
    {
        /// <summary>
        /// Shape data kept so EditorUpdate can rebuild the body: physicsSize holds width and height
        /// for rectangles and the radius in X for circles, and vertices is set only for polygons.
        /// </summary>
        PhysicsShapeType bodyShapeType;
        Vector2D physicsSize;
        Vector2D[] vertices;

        /// <summary>
        /// Cleared by EditorUpdate and Remove. The first Update that finds it false writes the
        /// entity's transform into the body and sets it true again, so simulation resumes from the
        /// edited placement.
        /// </summary>
        private bool isActive = true;

        /// <summary>
        /// Cached so the exact same delegate instances can later be removed from the notifiers.
        /// Created on the first SetAudioMaterial with a non-null material and cleared in Remove.
        /// </summary>
        PhysicsBeginContactDelegate beginContactDelegate;

        PhysicsEndContactDelegate endContactDelegate;

        /// <summary>
        /// Looping roll sound, started on the first counted contact when the material has sndRoll
        /// and kept until Remove.
        /// </summary>
        ISoundPlayer sndPlayerRoll;

        float targetRollVolume;

        /// <summary>
        /// Counts begin contacts with non-sensor bodies minus end contacts, floored at zero; zero
        /// makes CalculateRollSoundPitch return 0.
        /// </summary>
        int contactCount;

        bool collides;

        /// <summary>
        /// Advanced only in active Updates; an impact sound plays only after more than 0.1 of this
        /// time has passed since the last one.
        /// </summary>
        float timeSinceLastCollisionSound;

        /// <summary>
        /// Null means BeginContact and EndContact do nothing. It is also reapplied to every body
        /// EditorUpdate rebuilds.
        /// </summary>
        PhysicsMaterial physicsMaterial;

        /// <summary>
        /// Null until one of the Create methods runs; the property setters below forward to it only
        /// when it exists.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public IPhysicsBody PhysicsBody;

        /// <summary>
        /// The backing fields are written even when there is no body, so values set before creation
        /// survive; CreateShapeCommon copies Friction and Restitution into a new body.
        /// </summary>
        private float density;
        [Editable("Density")]
        [System.ComponentModel.Category("Physics")]
        public float Density
        {
            get { return density; }
            set
            {
                density = value;
                if (PhysicsBody != null)
                {
                    PhysicsBody.Density = value;
                }
            }
        }

        private float friction;
        [Editable("Friction")]
        [System.ComponentModel.Category("Physics")]
        public float Friction
        {
            get { return friction; }
            set
            {
                friction = value;
                if (PhysicsBody != null)
                {
                    PhysicsBody.Friction = value;
                }
            }
        }

        private float restitution;
        [Editable("Restitution")]
        [System.ComponentModel.Category("Physics")]
        public float Restitution
        {
            get { return restitution; }
            set
            {
                restitution = value;
                if (PhysicsBody != null)
                {
                    PhysicsBody.Restitution = value;
                }
            }
        }

        /// <summary>
        /// Gates ResetToPosition; when false, reset requests are ignored.
        /// </summary>
        [Editable("PositionCanBeReseted", DefaultValue = false)]
        [System.ComponentModel.Category("Physics")]
        public bool PositionCanBeReseted { get; set; }

        /// <summary>
        /// Used when we don't want to grab certain bodies at all.
        /// </summary>
        [Editable("NotGrabbedByTractorBeams", DefaultValue = false)]
        [System.ComponentModel.Category("Physics")]
        public bool NotGrabbedByTractorBeams { get; set; }


        /// <summary>
        /// Also applied by CreateShapeCommon and EditorUpdate, so a rebuilt body keeps the
        /// inverted-gravity setting.
        /// </summary>
        bool gravityIsInvertedInitially;

        [Editable("GravityInverted", DefaultValue = false)]
        [System.ComponentModel.Category("Physics")]
        public bool GravityIsInvertedInitially
        {
            get { return gravityIsInvertedInitially; }
            set
            {
                gravityIsInvertedInitially = value;
                if (PhysicsBody != null)
                {
                    PhysicsBody.ReverseGravity = value;
                }
            }
        }

        /// <summary>
        /// Set true only at the end of CreateShapeCommon, so it stays false until a body has been
        /// created and configured.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool IsInitializationComplete { get; private set; }

        /// <summary>
        /// These defaults must be in the fields before any Create call, because CreateShapeCommon
        /// reads Friction and Restitution from them.
        /// </summary>
        public Physicalized()
        {
            density = 1.0f;
            friction = 0.2f;
            restitution = 0;
            this.isUpdatedAlways = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the defaults exist before CreateRectangle
        /// reads them.
        /// </summary>
        public Physicalized(
            Vector3D position,
            float rectangleWidth,
            float rectangleHeight,
            float mass,
            PhysicsCollisionGroup collisionGroup,
            bool isDynamic)
            : this()
        {
            CreateRectangle(position, rectangleWidth, rectangleHeight, mass, collisionGroup, isDynamic);
        }

        public Physicalized(
            Vector3D position,
            Vector2D[] vertices,
            float mass,
            PhysicsCollisionGroup collisionGroup,
            bool isDynamic)
            : this()
        {
            CreateBodyFromPoly(
                position,
                vertices,
                mass,
                collisionGroup,
                isDynamic);
        }

        public Physicalized(
            Vector3D position,
            float sphereRadius,
            float mass,
            PhysicsCollisionGroup collisionGroup,
            bool isDynamic)
            : this()
        {
            CreateSphere(position, sphereRadius, mass, collisionGroup, isDynamic);
        }
        
        /// <summary>
        /// Rebuilds the body every editor tick so changes to scale or position show up immediately,
        /// carrying the old body's settings over to the new one.
        /// </summary>
        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            // Makes the next Update push the entity's edited position and angle into the body
            // rather than reading them back.
            isActive = false;

            // Keeps the rectangle built below from getting zero or negative size; for example, an
            // XScale of 0 becomes 0.001.
            XScale = Math.Max(0.001f, XScale);
            YScale = Math.Max(0.001f, YScale);

            if (!IsRemoved && PhysicsBody != null)
            {
                // Read before Remove, because the new body is created from only size, density and
                // group, and the rest has to be copied over afterwards.
                float density = PhysicsBody.Density;
                float friction = PhysicsBody.Friction;
                float restitution = PhysicsBody.Restitution;
                PhysicsCollisionGroup group = this.PhysicsBody.CollisionGroup;
                PhysicsBodyType physType = this.PhysicsBody.BodyType;

                //recreate body
                PhysicsBody.Remove();
                PhysicsBody = null;
                // Only the rectangle uses scale: a 2 by 1 rectangle at XScale 3 is rebuilt as 6 by
                // 1. The circle reuses the stored radius and the polygon the stored vertices.
                switch (bodyShapeType)
                {
                    case PhysicsShapeType.Sphere:
                        PhysicsBody = PhysicsManager.Core.CreateBody2DCircle(physicsSize.X, density, group);
                        break;
                    case PhysicsShapeType.Rectangle:
                        PhysicsBody = PhysicsManager.Core.CreateBody2DRectangle(physicsSize.X * XScale, physicsSize.Y * YScale, density, group);
                        break;
                    case PhysicsShapeType.Polygon:
                        PhysicsBody = PhysicsManager.Core.CreateBody2D(vertices, density, group);
                        break;
                }
                // Only X and Y are set here; the angle reaches the body in the following Update's
                // inactive branch.
                PhysicsBody.Position = new Vector2D(XPosition, YPosition);
                PhysicsBody.BodyType = physType;
                PhysicsBody.Friction = friction;
                PhysicsBody.Restitution = restitution;
                PhysicsBody.ReverseGravity = gravityIsInvertedInitially;
                PhysicsBody.PhysicsMaterial = physicsMaterial;
                PhysicsBody.ParentEntity = this;
            }
        }

        /// <summary>
        /// The active branch advances the sound timer and reads the body's transform back. The
        /// other branch runs once after an editor tick, pushing the entity's transform into the
        /// body and reactivating it.
        /// </summary>
        public override void Update(float deltaTime, float realDeltatime)
        {
            if (!IsRemoved && isActive)
            {
                timeSinceLastCollisionSound += deltaTime;
                UpdatePosition();
            }
            else if (!IsRemoved)
            {
                isActive = true;

                if (this.PhysicsBody != null)
                {
                    PhysicsBody.Position = this.Position.ToVector2D();
                    PhysicsBody.Angle = this.ZAngle;
                }
            }

            // Runs on both branches, whenever a body with a material and a roll player exist.
            if (PhysicsBody != null && PhysicsBody.PhysicsMaterial != null && sndPlayerRoll != null)
            {
                targetRollVolume = CalculateRollSoundVolume(PhysicsBody);
                sndPlayerRoll.PlaybackSpeed = CalculateRollSoundPitch(PhysicsBody);
                // Eases the volume toward the target at rate 7 so the roll sound does not jump
                // between frames.
                sndPlayerRoll.Volume = Matf.InterpolateTowardsValue(sndPlayerRoll.Volume, targetRollVolume, deltaTime, 7);
                sndPlayerRoll.Position = Position;
            }
        }

        public void UpdatePosition()
        {
            // Skipped while editing so the editor's placement is not overwritten. Only X, Y and
            // ZAngle are copied; Z is left as it is.
            if (PhysicsBody != null && !Globals.editingInEditor)
            {
                PhysicsBody.UpdateInterpolatedTransformation();
                this.ZAngle = PhysicsBody.Angle;
                Vector2D pos = PhysicsBody.Position;
                XPosition = pos.X;
                YPosition = pos.Y;
            }
        }

        /// <summary>
        /// Dereferences PhysicsBody, so a body must already exist. A null material only
        /// unsubscribes the handlers and keeps the cached delegates.
        /// </summary>
        public void SetAudioMaterial(PhysicsMaterial material)
        {
            this.physicsMaterial = material;
            this.PhysicsBody.PhysicsMaterial = material;
            if(material == null)
            {
                if (beginContactDelegate != null)
                {
                    PhysicsManager.Core.PhysicsBeginContactNotifier -= beginContactDelegate;
                    PhysicsManager.Core.PhysicsEndContactNotifier -= endContactDelegate;
                }
            }
            else
            {
                if (beginContactDelegate == null)
                {
                    beginContactDelegate = BeginContact;
                    endContactDelegate = EndContact;
                }
                // Removing before adding means repeated calls leave one subscription per notifier
                // instead of stacking handlers.
                PhysicsManager.Core.PhysicsBeginContactNotifier -= beginContactDelegate;
                PhysicsManager.Core.PhysicsEndContactNotifier -= endContactDelegate;
                PhysicsManager.Core.PhysicsBeginContactNotifier += beginContactDelegate;
                PhysicsManager.Core.PhysicsEndContactNotifier += endContactDelegate;
            }

            PhysicsBody.ParentEntity = this;
        }

        /// <summary>
        /// True while a reset animation runs, so overlapping reset requests are ignored.
        /// </summary>
        bool isResettingPos;

        public void ResetToPosition(Vector2D position)
        {
            if (PositionCanBeReseted && !isResettingPos)
            {
                isResettingPos = true;

                OnStartResetingPosition();

                // Each interpolation step passes progress from 0 to 1 to OnResetingPosition. The
                // final callback moves the body, calls Update with zero time so the sound timer
                // does not advance, wakes the body, fires OnResetedPosition and releases the
                // guard.
                SceneManager.CurrentScene.InterpolatorManager.Create(
                    0, 1,
                    0.4f,
                    true,
                    (i) => OnResetingPosition(i.Value),
                    (i) =>
                    {
                        this.PhysicsBody.Position = position;
                        this.Update(0,0);
                        this.PhysicsBody.IsAwake = true;
                        OnResetedPosition();
                        isResettingPos = false;
                    });
            }
        }

        /// <summary>
        /// Doesn't add to scene.
        /// </summary>
        protected void CreateBodyFromPoly(
            Vector3D position,
            Vector2D[] vertices,
            float mass,
            PhysicsCollisionGroup collisionGroup,
            bool isDynamic)
        {
            this.PhysicsBody = PhysicsManager.Core.CreateBody2D(vertices, mass, collisionGroup);
            this.bodyShapeType = PhysicsShapeType.Polygon;
            // Stores the caller's array reference, so later changes to that array also affect
            // bodies that EditorUpdate rebuilds.
            this.vertices = vertices;
            CreateShapeCommon(position, isDynamic);
        }

        /// <summary>
        /// Doesn't add to scene.
        /// </summary>
        protected void CreateRectangle(
            Vector3D position,
            float rectangleWidth,
            float rectangleHeight,
            float mass,
            PhysicsCollisionGroup collisionGroup,
            bool isDynamic)
        {
            this.PhysicsBody = PhysicsManager.Core.CreateBody2DRectangle(rectangleWidth, rectangleHeight, mass, collisionGroup);
            this.bodyShapeType = PhysicsShapeType.Rectangle;
            this.physicsSize = new Vector2D(rectangleWidth, rectangleHeight);
            CreateShapeCommon(position, isDynamic);
        }

        /// <summary>
        /// Doesn't add to scene.
        /// </summary>
        protected void CreateSphere(
            Vector3D position,
            float sphereRadius,
            float mass,
            PhysicsCollisionGroup collisionGroup,
            bool isDynamic)
        {
            // The box is 2r wide and 2r tall; a radius of 0.5 gives a 1 by 1 box.
            this.BoundingShape = new OBRect2D(position.X, position.Y, sphereRadius * 2.0f, sphereRadius * 2.0f, sphereRadius, sphereRadius, position.Z, ZAngle);
            this.PhysicsBody = PhysicsManager.Core.CreateBody2DCircle(sphereRadius, mass, collisionGroup);
            this.bodyShapeType = PhysicsShapeType.Sphere;
            // Only X is used for circles; Y is zero.
            this.physicsSize = new Vector2D(sphereRadius, 0);
            CreateShapeCommon(position, isDynamic);
        }

        /// <summary>
        /// Empty hooks that subclasses can override around the reset animation: start, each
        /// progress step, and completion.
        /// </summary>
        protected virtual void OnStartResetingPosition()
        {
        }

        protected virtual void OnResetingPosition(float resetationProgress)
        { 
        }

        protected virtual void OnResetedPosition()
        {
        }

        /// <summary>
        /// Finishing steps shared by all three Create methods. It must run after PhysicsBody has
        /// been assigned, because it writes to it straight away.
        /// </summary>
        private void CreateShapeCommon(Vector3D position, bool isDynamic)
        {
            // Sets the entity's position including Z; the body only takes X and Y.
            Position = position;
            PhysicsBody.Friction = Friction;
            PhysicsBody.Restitution = Restitution;
            PhysicsBody.ReverseGravity = gravityIsInvertedInitially;

            if(isDynamic)
            {
                PhysicsBody.BodyType = PhysicsBodyType.Dynamic;
                PhysicsBody.IsStatic = false;
            }
            else
            {
                PhysicsBody.BodyType = PhysicsBodyType.Static;
            }

            PhysicsBody.ParentEntity = this;

            // A position at the origin leaves the body where the factory placed it, because only
            // non-zero X or Y is written.
            if(position.X != 0 || position.Y != 0)
            {
                PhysicsBody.Position = new Vector2D(position.X, position.Y);
            }

            IsInitializationComplete = true;
        }

        /// <summary>
        /// The subscription is global, so this runs for every contact in the physics world; bodies
        /// not owned by this entity fall through to the null check below.
        /// </summary>
        private void BeginContact(Vector2D collisionPoint, float velocity, Vector2D normal, Vector2D velA, Vector2D velB, IPhysicsBody bodyA, IPhysicsBody bodyB)
        {
            if (physicsMaterial == null)
                return;

            bool isOtherRockSoft = false;
            IPhysicsBody bodyWithMaterial = null;

            // The cast to object forces a reference comparison of the owner against this instance.
            if (bodyA.ParentEntity == (object)this)
            {
                bodyWithMaterial = bodyA;
                // Contacts with sensors return before anything else, so they neither play sounds
                // nor raise contactCount.
                if (bodyB.CollisionGroup == PhysicsCollisionGroup.Sensors)
                    return;
                if (bodyB.PhysicsMaterial != null && bodyB.PhysicsMaterial.isSoft)
                    isOtherRockSoft = true;

            }
            else if (bodyB.ParentEntity == (object)this)
            {
                bodyWithMaterial = bodyB;
                if (bodyA.CollisionGroup == PhysicsCollisionGroup.Sensors)
                    return;
                if (bodyA.PhysicsMaterial != null && bodyA.PhysicsMaterial.isSoft)
                    isOtherRockSoft = true;
            }

            if (bodyWithMaterial == null)
                return;

            collides = true;

            if (timeSinceLastCollisionSound > 0.1f)
            {
                // Bodies heavier than 40 have their playback speed multiplied by 0.25 after the
                // random variation is applied.
                float massReduction = bodyWithMaterial.Mass > 40 ? 0.25f : 1.0f; //makes heavy objects sound deeper.
                timeSinceLastCollisionSound = 0;
                velocity = Math.Abs(velocity);

                // Against a soft material the hard and mid thresholds are five times higher: with
                // a hard threshold of 10, only speeds above 50 play a hard sound. The low
                // threshold is not scaled.
                if (velocity > physicsMaterial.hardCollisionVelocityThreshold * (isOtherRockSoft ? 5 : 1))
                {
                    int count = physicsMaterial.sndCollisionHard.Length;
                    var sndConfig = physicsMaterial.sndCollisionHard[Matf.Random.Next(count)];
                    // The hard volume starts at 1, is reduced by a random amount drawn with
                    // volumeVariation, and is then scaled by the sound config's default volume.
                    float sndVolume = 1.0f - Matf.Random.Float(physicsMaterial.volumeVariation);
                    sndVolume *= sndConfig.DefaultSoundPlayConfig.Volume;

                    if (sndVolume > 0)
                    {
                        ISoundPlayer sndPlayer = SoundManager.Core.Play(sndConfig, bodyWithMaterial.Position.ToVector3D(ZPosition), sndVolume);
                        sndPlayer.PlaybackSpeed += Matf.Random.Float(-physicsMaterial.playbackSpeedVariation, physicsMaterial.playbackSpeedVariation);
                        sndPlayer.PlaybackSpeed *= massReduction;
                    }
                }
                else if (velocity > physicsMaterial.midCollisionVelocityThreshold * (isOtherRockSoft ? 5 : 1))
                {
                    int count = physicsMaterial.sndCollisionMid.Length;
                    var sndConfig = physicsMaterial.sndCollisionMid[Matf.Random.Next(count)];
                    // The volume rises linearly from the mid to the hard threshold, with a floor
                    // of 0.1. With thresholds 2 and 6, a velocity of 4 gives (4-2)/(6-2) = 0.5.
                    float sndVolume = Math.Max(0.1f, (velocity - physicsMaterial.midCollisionVelocityThreshold) / (physicsMaterial.hardCollisionVelocityThreshold - physicsMaterial.midCollisionVelocityThreshold));
                    sndVolume -= Matf.Random.Float(physicsMaterial.volumeVariation);
                    sndVolume *= sndConfig.DefaultSoundPlayConfig.Volume;

                    if (sndVolume > 0)
                    {
                        ISoundPlayer sndPlayer = SoundManager.Core.Play(sndConfig, bodyWithMaterial.Position.ToVector3D(ZPosition), sndVolume);
                        sndPlayer.PlaybackSpeed += Matf.Random.Float(-physicsMaterial.playbackSpeedVariation, physicsMaterial.playbackSpeedVariation);
                        sndPlayer.PlaybackSpeed *= massReduction;
                    }
                }
                else if (velocity > physicsMaterial.lowCollisionVelocityThreshold)
                {
                    int count = physicsMaterial.sndCollisionLow.Length;
                    var sndConfig = physicsMaterial.sndCollisionLow[Matf.Random.Next(count)];

                    // Same ramp between the low and mid thresholds: with 1 and 2, a velocity of
                    // 1.5 gives 0.5.
                    float sndVolume = Math.Max(0.1f, (velocity - physicsMaterial.lowCollisionVelocityThreshold) / (physicsMaterial.midCollisionVelocityThreshold - physicsMaterial.lowCollisionVelocityThreshold));

                    // Against soft materials it subtracts ten times the random variation plus 0.6,
                    // which often leaves the volume at or below zero, so no sound plays.
                    if (isOtherRockSoft)
                        sndVolume -= Matf.Random.Float(physicsMaterial.volumeVariation) * 10 + 0.6f;
                    else
                        sndVolume -= Matf.Random.Float(physicsMaterial.volumeVariation);

                    sndVolume *= sndConfig.DefaultSoundPlayConfig.Volume;

                    // A volume of zero or less skips playback entirely rather than starting a
                    // silent sound.
                    if (sndVolume > 0)
                    {
                        ISoundPlayer sndPlayer = SoundManager.Core.Play(sndConfig, bodyWithMaterial.Position.ToVector3D(ZPosition), sndVolume);
                        sndPlayer.PlaybackSpeed += Matf.Random.Float(-physicsMaterial.playbackSpeedVariation, physicsMaterial.playbackSpeedVariation);
                        sndPlayer.PlaybackSpeed *= massReduction;
                    }
                }
            }

            // Only one roll player is ever created per instance; later contacts reuse it.
            if (physicsMaterial.sndRoll != null && sndPlayerRoll == null)
            {
                sndPlayerRoll = SoundManager.PlaySound(physicsMaterial.sndRoll, this.Position);
            }

            contactCount++;
        }

        /// <summary>
        /// Any contact end involving this body decrements the count, and the floor keeps the count
        /// from going negative when the matching begin was filtered out.
        /// </summary>
        private void EndContact(IPhysicsBody bodyA, IPhysicsBody bodyB)
        {
            if (physicsMaterial == null)
                return;

            if (bodyA.ParentEntity == (object)this || bodyB.ParentEntity == (object)this)
            {
                collides = false;

                contactCount--;
                if (contactCount < 0)
                    contactCount = 0;
            }
        }


        /// <summary>
        /// Returns playback speed 0 while no contacts remain. Otherwise it is 3 times the absolute
        /// angular velocity divided by fastRollThreshold, capped at 1: with threshold 6 and an
        /// angular velocity of 1, it gives 0.5.
        /// </summary>
        private float CalculateRollSoundPitch(IPhysicsBody body)
        {
            if (contactCount == 0)
            {
                return 0f;
            }

            float rollVolume = Math.Min(1, 3 * Math.Abs(body.AngularVelocity) / physicsMaterial.fastRollThreshold);

            return rollVolume;
        }

        /// <summary>
        /// An absolute angular velocity below 0.1 returns 0. Otherwise the volume is 4 times the
        /// angular velocity divided by fastRollThreshold, capped at 0.35: with threshold 6 and 0.3,
        /// it gives 0.2.
        /// </summary>
        private float CalculateRollSoundVolume(IPhysicsBody body)
        {
            float velRot = Math.Abs(body.AngularVelocity);

            if (velRot < 0.1f)
            {
                return 0.0f;
            }


            float rollVolume = Math.Min(0.35f, 4*velRot / physicsMaterial.fastRollThreshold);

            return rollVolume;
        }

        public void DebugRender(ColorF color)
        {
            if (PhysicsBody != null)
            {
                PhysicsBody.DebugRender(color);
            }
        }

        /// <summary>
        /// Deactivates, removes the body, unsubscribes from both notifiers and releases the roll
        /// player before base.Remove. Clearing beginContactDelegate means a later SetAudioMaterial
        /// creates the handlers again.
        /// </summary>
        public override void Remove()
        {
            isActive = false;

            if (PhysicsBody != null)
            {
                PhysicsBody.Remove();
            }

            if (beginContactDelegate != null)
            {
                PhysicsManager.Core.PhysicsBeginContactNotifier -= beginContactDelegate;
                PhysicsManager.Core.PhysicsEndContactNotifier -= endContactDelegate;
                beginContactDelegate = null;
            }

            if (sndPlayerRoll != null)
            {
                sndPlayerRoll.Remove();
                sndPlayerRoll = null;
            }


            base.Remove();
        }

        public override string ToString()
        {
            // Shows the body's description when one exists, otherwise the entity's.
            if(PhysicsBody != null)
                return PhysicsBody.ToString();
            return base.ToString();
        }

        public void OnFlipXScale()
        {
            
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsXPosFlipped
        {
            get { return true; }
        }
    }
}
