/*
 * Builds configured particle-system settings for several effects: a one-off burst, gravity-driven
 * streaks, emitted puffs, recursive lightning segments, particles flowing across a rectangle,
 * particles scattered in a polygon, and particles orbiting an origin. Each factory method creates
 * a settings subclass and fills the inherited fields: texture, particle count, origin,
 * SrcAlpha/One additive blending, and one bucket with useBucketZ off. It then hands that
 * subclass's bucket-init, particle-init, optional per-frame start and per-particle update methods
 * to the base class as delegates. Per-particle state is packed into energy, customData and
 * customData2, with a different meaning in each effect. Data-driven effects read their tunables
 * from a nested serializable Data class built on ParticleSystemSettingsData.
 */
using System;
using AdvanceMath;

namespace TE
{
    public static class ParticleSystemSettingsFactory
    {
        /// <summary>
        /// Returns the burst effect as the base type, so callers cannot reach its private subclass;
        /// texture and particle count come straight from the arguments.
        /// </summary>
        public static ParticleSystemSettings ExplosionTest( int particleCount, Vector3D originPosition, ITexture texture )
        {
            var settings = new ParticleSystemSettings_ExplosionTest();
            settings.texture = texture;
            settings.particleCount = particleCount;
            settings.zBucketCount = 1;
            settings.originPosition = originPosition;
            settings.blendSrc = BlendSrc.SrcAlpha;
            settings.blendDest = BlendDest.One;
            settings.useBucketZ = false;
            // These delegates are bound to this settings instance, so they read its originPosition
            // and random at the moment they run.
            settings.bucketInitFunc = settings.ParticleSameZBucketInit;
            settings.particleInitFunc = settings.ParticleInit;
            settings.particleUpdateFunc = settings.ParticleUpdate;
            return settings;
        }

        /// <summary>
        /// Each particle accelerates out of the origin on a decaying push, shrinks to nothing over
        /// one second of energy, and is then marked for respawn.
        /// </summary>
        private class ParticleSystemSettings_ExplosionTest : ParticleSystemSettings
        {
            /// <summary>
            /// Unlike the other effects, this fills every slot in the bucket and ignores
            /// particleCount.
            /// </summary>
            internal void ParticleSameZBucketInit( ParticleSameZBucket bucket )
            {
                var particles = bucket.Particles;
                for ( int i = 0; i < particles.Length; i++ )
                {
                    particles[i] = new ParticleData( false );
                    ParticleInit( ref particles[i] );
                }
            }
            /// <summary>
            /// customData2 holds the particle's acceleration rather than its velocity; velocity
            /// starts at zero and builds up from it in ParticleUpdate.
            /// </summary>
            internal void ParticleInit( ref ParticleData particle )
            {
                particle.transformation.Position = originPosition;
                particle.energy = 0f;
                float force = 10000f;
                // The push is drawn between 5000 and 10000 along X and then spun about Z by a
                // random angle. Z is then replaced by a draw in ±10000 and Y is lowered by 5500,
                // so bursts lean toward negative Y.
                particle.customData2 = new Vector3D( random.Float( force * 0.5f, force ), 0, 0 );
                particle.customData2.RotateZ( random.DegreeAngle() );
                particle.customData2.Z = random.Float( -force, force );
                particle.customData2.Y -= 5500f;
                particle.velocity = Vector3D.Zero;
            }
            /// <summary>
            /// Uses explicit Euler steps: decay the acceleration, add it to velocity, then add
            /// velocity to position. The order means each frame moves with the velocity just
            /// updated.
            /// </summary>
            internal void ParticleUpdate( ref ParticleData particle, float deltatime )
            {
                // Multiplies the acceleration by (1 − 5·deltatime); at deltatime 0.02 it keeps 90%
                // per frame, and at deltatime 0.2 or more the factor reaches zero or flips sign.
                particle.customData2 = particle.customData2 - particle.customData2 * 5f * deltatime;
                particle.velocity = particle.velocity + particle.customData2 * deltatime;
                particle.transformation.Position += particle.velocity * deltatime;
                particle.energy += deltatime;
                // energy counts seconds since spawn, so the scale eases from 30 toward 0 over the
                // first second.
                float newsize = Matf.CosineInterpolate( 30f, 0f, particle.energy );
                particle.transformation.XScale = newsize;
                particle.transformation.YScale = newsize;
                // Respawn happens once energy passes 1, which gives every particle about one
                // second of life.
                if ( particle.energy > 1f )
                {
                    particle.state = ParticleState.Respawn;
                }
            }
        }

        #region Sparks
        /// <summary>
        /// The texture is taken from data.Texture once, here; later texture-key changes on data do
        /// not reach this settings object.
        /// </summary>
        public static ParticleSystemSettings_Sparks Sparks( int particleCount, Vector3D position, ParticleSystemSettings_Sparks.Data data )
        {
            var settings = new ParticleSystemSettings_Sparks();
            settings.particleCount = particleCount;
            settings.originPosition = position;
            settings.texture = data.Texture;
            settings.Datas = data;
            settings.zBucketCount = 1;
            settings.blendSrc = BlendSrc.SrcAlpha;
            settings.blendDest = BlendDest.One;
            settings.useBucketZ = false;
            settings.bucketInitFunc = settings.ParticleSameZBucketInit;
            settings.particleInitFunc = settings.ParticleInit;
            settings.particleUpdateFunc = settings.ParticleUpdate;
            return settings;
        }


        /// <summary>
        /// Particles start at the origin with a Gaussian speed, direction and lifetime, are pulled
        /// by a constant X/Y gravity, slowed by proportional friction, and drawn stretched along
        /// their velocity until their lifetime runs out.
        /// </summary>
        public class ParticleSystemSettings_Sparks : ParticleSystemSettings
        {
            public ParticleSystemSettings_Sparks.Data Datas { get; set; }

            /// <summary>
            /// particleCount is clamped to the bucket size first, so only the first particleCount
            /// slots are rebuilt and initialized; any slots past that are left as they were.
            /// </summary>
            internal void ParticleSameZBucketInit( ParticleSameZBucket bucket )
            {
                var particles = bucket.Particles;
                // Example: particleCount 500 with a 256-slot bucket becomes 256, and that lower
                // value stays in particleCount.
                particleCount = Math.Min( particleCount, particles.Length );
                for ( int i = 0; i < particleCount; i++ )
                {
                    particles[i] = new ParticleData( false );
                    ParticleInit( ref particles[i] );
                }
            }
            /// <summary>
            /// energy is the remaining lifetime and customData keeps the starting lifetime, so the
            /// pair later gives a 1-to-0 progress ratio.
            /// </summary>
            internal void ParticleInit( ref ParticleData particle )
            {
                particle.transformation.Position = originPosition;
                particle.energy = Matf.Random.GaussianFloat( Datas.lifeTime, Datas.lifeTimeDeviation );
                particle.customData = particle.energy;
                // The speed is built along +X, then the vector is rotated by a Gaussian angle in
                // degrees around directionDegrees, so the speed and direction spreads stay
                // independent.
                particle.velocity = new Vector3D( Matf.Random.GaussianFloat( Datas.speed, Datas.speedDeviation ), 0, 0 );
                float angle = Matf.Random.GaussianFloat( Datas.directionDegrees, Datas.directionDeviationDegrees );
                // The rotation is done on a local copy and written back before Z is set. Rotating
                // about Z leaves Z alone, so the separate zSpeed draw that follows is the only
                // vertical-depth motion.
                Vector3D tmp = particle.velocity;
                tmp.RotateZ( angle );
                particle.velocity = tmp;
                particle.velocity.Z = Matf.Random.GaussianFloat( Datas.zSpeed, Datas.zSpeedDeviation );
            }
            /// <summary>
            /// Gravity is added before friction, and both act before position moves, so this
            /// frame's gravity is already damped once.
            /// </summary>
            internal void ParticleUpdate( ref ParticleData particle, float deltatime )
            {
                particle.velocity.X += Datas.gravityX * deltatime;
                particle.velocity.Y += Datas.gravityY * deltatime;
                // Friction is proportional: velocity is multiplied by (1 −
                // frictionMultiplier·deltatime). With a multiplier of 2 at deltatime 0.1, 80% of
                // the velocity remains.
                particle.velocity -= particle.velocity * Datas.frictionMultiplier * deltatime;
                particle.transformation.Position += particle.velocity * deltatime;
                // The sprite turns to face its 2D travel direction; the minus sign converts the
                // vector angle into the transform's rotation sense.
                particle.transformation.Angle = -Matf.ToDegrees( particle.velocity.ToVector2D().Angle );
                particle.energy -= deltatime;
                // Progress runs from 1 at spawn to 0 at death. Example: a lifetime of 0.8 s with
                // 0.2 s left gives 0.25.
                float animationProgress = particle.energy / particle.customData;
                float newsize = Matf.CosineInterpolate( 0, Datas.size, animationProgress );
                // Length is the eased size times the current speed times trailLengthMult, so fast
                // sparks draw as long streaks and a stopped spark collapses to zero length while
                // keeping its height.
                particle.transformation.XScale = newsize * particle.velocity.Magnitude * Datas.trailLengthMult;
                particle.transformation.YScale = newsize;
                // Sparks die outright rather than respawn, so a burst runs once and ends.
                if ( particle.energy < 0 )
                {
                    particle.state = ParticleState.Dead;
                }
            }

            /// <summary>
            /// Editable, serializable tunables for the gravity-streak effect; each attribute string
            /// is the key stored in serialized data, independent of the C# property name.
            /// </summary>
            [TrueEngineSerializable("ParticleSystemSettings_Sparks")]
            public class Data : ParticleSystemSettingsData, ITrueEngineSerializableDataType
            {
                [TrueEngineSerializable( "DirectionDegrees" )]
                public float directionDegrees { get; set; }

                [TrueEngineSerializable( "DirectionDeviationDegrees" )]
                public float directionDeviationDegrees { get; set; }

                [TrueEngineSerializable( "Speed" )]
                public float speed { get; set; }

                [TrueEngineSerializable( "SpeedDeviation" )]
                public float speedDeviation { get; set; }

                [TrueEngineSerializable( "ZSpeed" )]
                public float zSpeed { get; set; }

                [TrueEngineSerializable( "ZSpeedDeviation" )]
                public float zSpeedDeviation { get; set; }

                [TrueEngineSerializable( "FrictionMultiplier" )]
                public float frictionMultiplier { get; set; }

                [TrueEngineSerializable( "LifeTime" )]
                public float lifeTime { get; set; }

                [TrueEngineSerializable( "LifeTimeDeviation" )]
                public float lifeTimeDeviation { get; set; }

                [TrueEngineSerializable( "Size" )]
                public float size { get; set; }

                [TrueEngineSerializable( "SizeDeviation" )]
                public float sizeDeviation { get; set; }

                [TrueEngineSerializable( "GravityX" )]
                public float gravityX { get; set; }

                [TrueEngineSerializable( "GravityY" )]
                public float gravityY { get; set; }

                [TrueEngineSerializable( "TrailLengthMult" )]
                public float trailLengthMult { get; set; }

                /// <summary>
                /// Both methods delegate to the shared helper. DeSerialize returns the helper's new
                /// object and does not fill this instance.
                /// </summary>
                public string Serialize()
                {
                    var result = TrueEngineSerializableEditableItemHelper.Serialize( this );
                    return result;
                }

                public object DeSerialize( string s )
                {
                    var result = TrueEngineSerializableEditableItemHelper.DeSerialize( s );
                    return result;
                }
            }
        }



        /// <summary>
        /// Base for every effect's Data class: it holds the texture, resolved from a serializable
        /// key, and the blend factors.
        /// </summary>
        [TrueEngineSerializable("ParticleSystemSettingsData")]
        public class ParticleSystemSettingsData
        {
            /// <summary>
            /// Defaults match the SrcAlpha/One additive blending that the factories set on the
            /// settings objects.
            /// </summary>
            public ParticleSystemSettingsData()
            {
                BlendSrc = BlendSrc.SrcAlpha;
                BlendDest = BlendDest.One;
            }

            string textureName;
            [TrueEngineSerializable("TextureKey")]
            public string CustomTextureKey
            {
                get
                {
                    return textureName;
                }
                // Null or empty keys are ignored. Otherwise Texture is reassigned to the lookup
                // result even when that is null, while the key is remembered only on success, so a
                // failed lookup leaves the old key readable next to a null Texture.
                set
                {
                    if ( string.IsNullOrEmpty( value ) == false )
                    {
                        Texture = GraphicsManager.GetTexture( value, true, false );
                        if ( Texture != null )
                        {
                            textureName = value;
                        }
                    }
                }
            }
            /// <summary>
            /// Hidden from property browsing and set only through CustomTextureKey, so the key, not
            /// the texture object, is what gets edited and serialized.
            /// </summary>
            [System.ComponentModel.Browsable( false )]
            public ITexture Texture { get; private set; }

            [TrueEngineSerializable( "BlendSrc" )]
            public BlendSrc BlendSrc { get; set; }

            [TrueEngineSerializable( "BlendDest" )]
            public BlendDest BlendDest { get; set; }
        }
        #endregion

        #region Smoke
        /// <summary>
        /// Same setup as the other data-driven effects, plus a per-frame start callback that
        /// handles emission.
        /// </summary>
        public static ParticleSystemSettings_Smoke Smoke( int particleCount, Vector3D position, ParticleSystemSettings_Smoke.Data data )
        {
            var settings = new ParticleSystemSettings_Smoke();
            settings.particleCount = particleCount;
            settings.originPosition = position;
            settings.texture = data.Texture;
            settings.Datas = data;
            settings.zBucketCount = 1;
            settings.blendSrc = BlendSrc.SrcAlpha;
            settings.blendDest = BlendDest.One;
            settings.useBucketZ = false;
            settings.bucketInitFunc = settings.ParticleSameZBucketInit;
            settings.particleInitFunc = settings.ParticleInit;
            // The start callback receives the whole particle array each frame; this is where dead
            // slots are revived one at a time.
            settings.particleUpdateStartFunc = settings.ParticleUpdateStart;
            settings.particleUpdateFunc = settings.ParticleUpdate;
            return settings;
        }

        /// <summary>
        /// Particles are emitted one at a time on a randomized interval. They drift with gravity
        /// and constant-rate friction, spin, fade between two alphas, grow between two sizes, and
        /// can optionally be pulled back toward the origin late in life.
        /// </summary>
        public class ParticleSystemSettings_Smoke : ParticleSystemSettings
        {
            public ParticleSystemSettings_Smoke.Data Datas { get; set; }

            /// <summary>
            /// Slots start Dead and ParticleInit is not called here; particles come alive only when
            /// ParticleUpdateStart runs ParticleInit on a dead slot.
            /// </summary>
            internal void ParticleSameZBucketInit( ParticleSameZBucket bucket )
            {
                var particles = bucket.Particles;
                particleCount = Math.Min( particleCount, particles.Length );
                for ( int i = 0; i < particleCount; i++ )
                {
                    particles[i] = new ParticleData( false );
                    particles[i].state = ParticleState.Dead;
                }
            }
            /// <summary>
            /// Here energy counts up from zero and customData holds the Gaussian lifetime, which is
            /// the reverse of the gravity-streak effect.
            /// </summary>
            internal void ParticleInit( ref ParticleData particle )
            {
                particle.transformation.Position = originPosition;
                particle.energy = 0f;
                particle.customData = Matf.Random.GaussianFloat( Datas.lifeTime, Datas.lifeTimeDeviation );
                particle.velocity = new Vector3D( Matf.Random.GaussianFloat( Datas.speed, Datas.speedDeviation ), 0, 0 );
                float angle = Matf.Random.GaussianFloat( Datas.directionDegrees, Datas.directionDeviationDegrees );
                Vector3D tmp = particle.velocity;
                tmp.RotateZ( angle );
                particle.velocity = tmp;
                // customData2.X is the spin rate in degrees per second, mirrored by a random sign
                // so about half the particles turn each way.
                particle.customData2.X = Matf.Random.GaussianFloat( Datas.rotationSpeed, Datas.rotationSpeedDeviation ) * Matf.Random.Sign();
                particle.velocity.Z = Matf.Random.GaussianFloat( Datas.zSpeed, Datas.zSpeedDeviation );
                // Marking the particle Alive here is what lets ParticleUpdateStart stop treating
                // this slot as free.
                particle.state = ParticleState.Alive;
            }

            /// <summary>
            /// Emission only runs while Datas.emits is true. Texture and blend are copied from
            /// Datas on each such call, so edits to Data show up live.
            /// </summary>
            internal void ParticleUpdateStart( ParticleData[] particles, float deltatimeSeconds )
            {
                if ( Datas.emits )
                {
                    // A null Datas.Texture keeps the current texture instead of clearing it.
                    if ( Datas.Texture != null )
                    {
                        texture = Datas.Texture;
                    }
                    blendSrc = Datas.BlendSrc;
                    blendDest = Datas.BlendDest;
                    // Accumulates time, and at most one particle is emitted per call. Example:
                    // with an interval of 0.1 and deltatime 0.25, one particle is emitted and 0.15
                    // s carries over toward the next interval.
                    Datas.timeSinceLastEmission += deltatimeSeconds;
                    if ( Datas.timeSinceLastEmission > Datas.timeBetweenEmissions )
                    {
                        // Revives the first Dead slot found. When none is free, nothing is
                        // emitted, but the interval below is still consumed.
                        for ( int i = 0; i < particles.Length; i++ )
                        {
                            if ( particles[i].state == ParticleState.Dead )
                            {
                                //load in the particle
                                ParticleInit( ref particles[i] );
                                break;
                            }
                        }
                        // Subtracting instead of zeroing keeps the leftover time.
                        // timeBetweenEmissions starts at 0, so the first call with a positive
                        // deltatime emits right away.
                        Datas.timeSinceLastEmission -= Datas.timeBetweenEmissions;
                        Datas.timeBetweenEmissions = Matf.Random.GaussianFloat( Datas.emissionIntervalSeconds, Datas.emissionIntervalDeviationSeconds );
                    }
                }
            }
            /// <summary>
            /// Friction removes a fixed amount of speed per second rather than a fraction of it, so
            /// particles come to a full stop in finite time.
            /// </summary>
            internal void ParticleUpdate( ref ParticleData particle, float deltatime )
            {
                particle.velocity.X += Datas.gravityX * deltatime;
                particle.velocity.Y += Datas.gravityY * deltatime;
                float speed = particle.velocity.Magnitude;
                float drop = Datas.frictionMultiplier * deltatime;
                // When speed ≤ drop the velocity is set to zero, which also avoids normalizing a
                // zero vector. Example: speed 10 with drop 5 becomes 5, and the next frame 5 is
                // not above 5, so it becomes zero. A negative friction clamps the comparison to 0
                // and speeds particles up.
                particle.velocity = speed > Math.Max( drop, 0f ) ? particle.velocity - particle.velocity.Normalized * drop : Vector3D.Zero;
                particle.energy += deltatime;
                // Progress is elapsed over lifetime, 0 at birth and 1 at death; it drives the
                // linear alpha fade and the size easing.
                float animationProgress = particle.energy / particle.customData;
                particle.alpha = Matf.LinearInterpolate( Datas.startAlpha, Datas.endAlpha, animationProgress );

                // The pull toward the origin is applied only when vacuumSuckVelocity is positive;
                // otherwise the plain size easing below is used.
                if ( Datas.vacuumSuckVelocity > 0f )
                {
                    // Only the direction to the origin is kept, so the pull speed depends on the
                    // settings and not on distance.
                    var dif = ( originPosition - particle.transformation.Position ).Normalized;

                    // The pull strength is progress rescaled against
                    // vacuumSuckStartLifetimePercentage and clamped to 0..1, so particles are not
                    // pulled before that point in their life.
                    float suckAmount = Matf.MinMaxNormalize( animationProgress, Datas.vacuumSuckStartLifetimePercentage, 1 );
                    suckAmount = Matf.ClampToZeroOneRange( suckAmount );

                    particle.transformation.Position += dif * suckAmount * Datas.vacuumSuckVelocity * deltatime;

                    // At pull strength 0.5 the alpha is multiplied by 0.75 and the size by 0.5. At
                    // full strength the alpha halves and the size reaches zero.
                    particle.alpha = ( 1f - suckAmount*0.5f ) * particle.alpha;

                    var newsize = ( 1f - suckAmount ) * Matf.CosineInterpolate( Datas.startSize, Datas.size, animationProgress );
                    particle.transformation.XScale = newsize;
                    particle.transformation.YScale = newsize;
                }
                else
                {
                    var newsize = Matf.CosineInterpolate( Datas.startSize, Datas.size, animationProgress );
                    particle.transformation.XScale = newsize;
                    particle.transformation.YScale = newsize;
                }
                // Velocity is applied after the optional pull, so both moves add up in the same
                // frame.
                particle.transformation.Position += particle.velocity * deltatime;
                // Angle grows by the spin rate drawn at init.
                particle.transformation.Angle += particle.customData2.X * deltatime;

                // Dying here frees the slot for ParticleUpdateStart to reuse on a later emission.
                if ( particle.energy > particle.customData )
                {
                    particle.state = ParticleState.Dead;
                }
            }

            /// <summary>
            /// Serializable tunables for the emitted-puff effect. The emission state at the end of
            /// the class has no serialization attribute.
            /// </summary>
            [TrueEngineSerializable("ParticleSystemSettings_Smoke")]
            public class Data : ParticleSystemSettingsData, ITrueEngineSerializableDataType
            {
                public Data()
                {
                    // New instances render after the blur post-effect unless the serialized value
                    // overrides it.
                    renderMoment = ParticleRenderMoment.AfterBlurPostfx;
                }
                [TrueEngineSerializable( "DirectionDegrees" )]
                public float directionDegrees { get; set; }

                [TrueEngineSerializable( "DirectionDeviationDegrees" )]
                public float directionDeviationDegrees { get; set; }

                [TrueEngineSerializable( "Speed" )]
                public float speed { get; set; }

                [TrueEngineSerializable( "SpeedDeviation" )]
                public float speedDeviation { get; set; }

                [TrueEngineSerializable( "RotationSpeed" )]
                public float rotationSpeed { get; set; }

                [TrueEngineSerializable( "RotationSpeedDeviation" )]
                public float rotationSpeedDeviation { get; set; }

                [TrueEngineSerializable( "ZSpeed" )]
                public float zSpeed { get; set; }

                [TrueEngineSerializable( "ZSpeedDeviation" )]
                public float zSpeedDeviation { get; set; }

                [TrueEngineSerializable( "FrictionMultiplier" )]
                public float frictionMultiplier { get; set; }

                [TrueEngineSerializable( "LifeTime" )]
                public float lifeTime { get; set; }

                [TrueEngineSerializable( "LifeTimeDeviation" )]
                public float lifeTimeDeviation { get; set; }

                [TrueEngineSerializable( "Size" )]
                public float size { get; set; }

                [TrueEngineSerializable( "StartSize" )]
                public float startSize { get; set; }

                [TrueEngineSerializable( "EmissionInterval" )]
                public float emissionIntervalSeconds { get; set; }

                [TrueEngineSerializable( "EmissionIntervalDeviation" )]
                public float emissionIntervalDeviationSeconds { get; set; }

                [TrueEngineSerializable( "GravityX" )]
                public float gravityX { get; set; }

                [TrueEngineSerializable( "GravityY" )]
                public float gravityY { get; set; }

                [TrueEngineSerializable( "TrailLengthMult" )]
                public float trailLengthMult { get; set; }

                [TrueEngineSerializable( "StartAlpha" )]
                public float startAlpha { get; set; }

                [TrueEngineSerializable( "EndAlpha" )]
                public float endAlpha { get; set; }

                [TrueEngineSerializable( "VacuumSuckVelocity" )]
                public float vacuumSuckVelocity { get; set; }

                [TrueEngineSerializable( "VacuumSuckStartLifetimePercentage" )]
                public float vacuumSuckStartLifetimePercentage { get; set; }

                [TrueEngineSerializable( "RenderMoment" )]
                public ParticleRenderMoment renderMoment { get; set; }

                /// <summary>
                /// Hidden from property browsing and not serialized, so emission is switched on
                /// from code, not from saved data.
                /// </summary>
                [System.ComponentModel.Browsable( false )]
                public bool emits { get; set; }

                /// <summary>
                /// Runtime emission timers live on Data rather than on the settings object, so
                /// settings objects sharing one Data instance share one timer.
                /// </summary>
                internal float timeSinceLastEmission;
                internal float timeBetweenEmissions;

                public string Serialize()
                {
                    var result = TrueEngineSerializableEditableItemHelper.Serialize( this );
                    return result;
                }

                /// <summary>
                /// Returns a new object from the helper, leaving this instance and its emission
                /// timers unchanged.
                /// </summary>
                public object DeSerialize( string s )
                {
                    var result = TrueEngineSerializableEditableItemHelper.DeSerialize( s );
                    return result;
                }
            }
        }
        #endregion

        #region Electricity Arc
        /// <summary>
        /// startEndPoints is read as consecutive pairs (0–1, 2–3, …), each pair producing one
        /// jagged arc.
        /// </summary>
        public static ParticleSystemSettings_ElectricityArc ElectricityArc( Vector2D[] startEndPoints, ITexture particleTexture )
        {
            var settings = new ParticleSystemSettings_ElectricityArc( startEndPoints );
            settings.texture = particleTexture;
            // The fixed 1000 is only an upper bound; ParticleUpdateStart overwrites particleCount
            // each frame with the number of segments it generated.
            settings.particleCount = 1000;
            settings.zBucketCount = 1;
            settings.originPosition = new Vector3D();
            settings.blendSrc = BlendSrc.SrcAlpha;
            settings.blendDest = BlendDest.One;
            settings.useBucketZ = false;
            settings.bucketInitFunc = settings.ParticleSameZBucketInit;
            settings.particleInitFunc = settings.ParticleInit;
            settings.particleUpdateStartFunc = settings.ParticleUpdateStart;
            settings.particleUpdateFunc = settings.ParticleUpdate;
            return settings;
        }

        /// <summary>
        /// Each frame it rebuilds every arc from scratch by recursive midpoint displacement. Each
        /// leaf segment becomes one particle stretched from its start point toward its end, so
        /// every call gives new random offsets.
        /// </summary>
        public class ParticleSystemSettings_ElectricityArc : ParticleSystemSettings
        {
            /// <summary>
            /// Working state for one ParticleUpdateStart call: the array being written and the next
            /// free slot in it.
            /// </summary>
            int particleIndex;
            ParticleData[] particles;
            public Vector2D[] startEndPoints;
            /// <summary>
            /// Displacement scales the starting offset relative to the pair's distance, Detail is
            /// the offset below which recursion stops, and Thickness scales segment width by 256.
            /// Callers set all three after construction.
            /// </summary>
            public float Displacement;
            public float Detail;
            public float Thickness;

            public ParticleSystemSettings_ElectricityArc( Vector2D[] startEndPoints )
            {
                this.startEndPoints = startEndPoints;
            }

            /// <summary>
            /// Slots are initialized in place without being rebuilt; the particles stay Alive and
            /// are only repositioned by ParticleUpdateStart.
            /// </summary>
            internal void ParticleSameZBucketInit( ParticleSameZBucket bucket )
            {
                var particles = bucket.Particles;
                particleCount = Math.Min( particleCount, particles.Length );
                for ( int i = 0; i < particleCount; i++ )
                {
                    ParticleInit( ref particles[i] );
                }
            }
            internal void ParticleInit( ref ParticleData particle )
            {
                particle.alpha = 1f;
                particle.transformation = new OBRect2DStruct( 0f, 0f, 1f, 1f, 0.5f, 0.75f, 0f, 0f );
                particle.state = ParticleState.Alive;
            }
            /// <summary>
            /// Keeps the array in a field so the recursive generator can write into it, and
            /// restarts filling at slot 0.
            /// </summary>
            internal void ParticleUpdateStart( ParticleData[] particles, float deltatimeSeconds )
            {
                this.particles = particles;
                particleIndex = 0;

                var ep = startEndPoints;
                var epl = ep.Length;
                // With an odd number of points the last one has no partner and is skipped.
                for ( int i = 0; i < epl; i += 2 )
                {
                    if ( i + 1 < epl )
                    {
                        Vector2D p1 = ep[i];
                        Vector2D p2 = ep[i + 1];
                        // The first offset is proportional to the pair's distance. Example: points
                        // 100 apart with Displacement 0.5 start at 50.
                        float dist = ( p1 - p2 ).Magnitude * Displacement;
                        Generate_ElectricityArc( p1, p2, dist );
                    }
                }
                // Only the segments generated this frame count as particles, so slots past
                // particleIndex keep stale transforms but fall outside the count.
                particleCount = particleIndex;
            }

            /// <summary>
            /// Left empty because all placement happens in ParticleUpdateStart.
            /// </summary>
            internal void ParticleUpdate( ref ParticleData particle, float deltatime )
            {

            }

            /// <summary>
            /// Splits the segment at a jittered midpoint while displace ≥ Detail, halving displace
            /// at each level. Example: 50 with Detail 10 goes 50→25→12.5→6.25, giving 8 leaf
            /// segments per pair. Detail has to be above zero for the halving to end.
            /// </summary>
            void Generate_ElectricityArc( Vector2D p1, Vector2D p2, float displace )
            {
                if ( displace < Detail )
                {
                    // Once the array is full, further leaf segments are dropped rather than
                    // overwriting earlier ones.
                    if ( particleIndex < particles.Length )
                    {
                        var dif = p2 - p1;
                        particles[particleIndex].transformation.Position2D = p1;
                        particles[particleIndex].transformation.XScale = 256f * Thickness;
                        // Height is twice the segment length; this factor together with the
                        // transform's anchor decides how far the sprite reaches from p1.
                        particles[particleIndex].transformation.YScale = dif.Magnitude * 2;
                        // The +90° turns the sprite's long Y axis onto the segment direction.
                        particles[particleIndex].transformation.Angle = -Matf.ToDegrees( dif.Angle ) + 90.0f;
                        particleIndex++;
                    }
                    else
                    {
                        //particles are full, we don't care
                    }
                }
                else
                {
                    Vector2D mid = ( p1 + p2 ) * 0.5f;
                    // The midpoint is moved by up to ±displace/2 on each axis.
                    mid.X += ( random.Float() - 0.5f ) * displace;
                    mid.Y += ( random.Float() - 0.5f ) * displace;
                    displace *= 0.5f;
                    Generate_ElectricityArc( p1, mid, displace );
                    // The second half is generated from p2 toward mid, so that segment starts at
                    // the far end and points back toward the middle.
                    Generate_ElectricityArc( p2, mid, displace );
                }
            }
        }
        #endregion

        #region Tractor beam
        /// <summary>
        /// Particle count scales with the rectangle's area. Example: a 2000×100 shape at density
        /// 0.001 gives 200 particles.
        /// </summary>
        public static ParticleSystemSettings TractorBeam( float particleDensity, OBRect2D beamBoundingShape, float particleFadeAreaLength, float particleSpeed, ITexture particleTexture, ITexture particleTextureBlurred )
        {
            var settings = new ParticleSystemSettings_TractorBeam( beamBoundingShape, particleFadeAreaLength, particleSpeed );
            settings.texture = particleTexture;
            settings.textureBlurred = particleTextureBlurred;
            settings.particleCount = (int)Math.Floor( beamBoundingShape.GetArea() * particleDensity );
            settings.zBucketCount = 1;
            settings.originPosition = new Vector3D();
            settings.blendSrc = BlendSrc.SrcAlpha;
            settings.blendDest = BlendDest.One;
            settings.useBucketZ = false;
            settings.bucketInitFunc = settings.ParticleSameZBucketInit;
            settings.particleInitFunc = settings.ParticleInit;
            settings.particleUpdateFunc = settings.ParticleUpdate;
            return settings;
        }

        /// <summary>
        /// Particles travel from the rectangle's left edge to its right edge along parallel lines.
        /// They carry their travel distance in energy and respawn at the left edge once they pass
        /// the beam length.
        /// </summary>
        class ParticleSystemSettings_TractorBeam : ParticleSystemSettings
        {
            AdvanceMath.Vector2D startBarrierStart, startBarrierEnd, endBarrierStart, endBarrierEnd;
            AdvanceMath.Vector2D startBarrierStartFade, startBarrierEndFade, endBarrierStartFade, endBarrierEndFade;
            float particleSpeed;
            float beamLength;

            /// <summary>
            /// Reads two sets of corners: the full rectangle, and one with its width reduced by the
            /// fade length (never below 1). The width is then set back to its original value.
            /// </summary>
            public ParticleSystemSettings_TractorBeam( OBRect2D beamBoundingShape, float particleFadeAreaLength, float particleSpeed )
            {
                var origWidth = beamBoundingShape.Width;

                startBarrierStart = beamBoundingShape.UpperLeftCorner;
                startBarrierEnd = beamBoundingShape.LowerLeftCorner;

                endBarrierStart = beamBoundingShape.UpperRightCorner;
                endBarrierEnd = beamBoundingShape.LowerRightCorner;

                beamBoundingShape.Width = Math.Max( 1f, beamBoundingShape.Width - particleFadeAreaLength );

                startBarrierStartFade = beamBoundingShape.UpperLeftCorner;
                startBarrierEndFade = beamBoundingShape.LowerLeftCorner;

                endBarrierStartFade = beamBoundingShape.UpperRightCorner;
                endBarrierEndFade = beamBoundingShape.LowerRightCorner;

                this.particleSpeed = particleSpeed;

                beamBoundingShape.Width = origWidth;
                // The beam length is measured along the top edge, from upper-left to upper-right.
                beamLength = ( endBarrierStart - startBarrierStart ).Magnitude;
            }

            /// <summary>
            /// Live particles are spread across the whole beam at start; ParticleInit picks a
            /// random position along it for any slot not in Respawn state.
            /// </summary>
            internal void ParticleSameZBucketInit( ParticleSameZBucket bucket )
            {
                var particles = bucket.Particles;
                particleCount = Math.Min( particleCount, particles.Length );
                for ( int i = 0; i < particleCount; i++ )
                {
                    ParticleInit( ref particles[i] );
                    particles[i].state = ParticleState.Alive;
                }
            }
            /// <summary>
            /// Respawned particles restart at the start edge (0); fresh ones start at a random
            /// fraction of the way across.
            /// </summary>
            internal void ParticleInit( ref ParticleData particle )
            {
                var posInterpX = particle.state == ParticleState.Respawn ? 0f : random.Float();
                ResetParticlePos( ref particle, posInterpX );
            }
            /// <summary>
            /// Moves the particle, stretches it with speed, fades it in, and advances energy by the
            /// distance covered.
            /// </summary>
            internal void ParticleUpdate( ref ParticleData particle, float deltatime )
            {
                Vector3D pos = particle.transformation.Position + particle.velocity * deltatime;
                particle.transformation.Position = pos;
                // Stretch is the stored speed factor times GameSpeed, but never thinner than the
                // height. Example: size 30, speed 1000 gives 45, which becomes 45 at GameSpeed 1
                // and stays 30 at GameSpeed 0.5.
                particle.transformation.XScale = Math.Max( particle.transformation.YScale, particle.customData2.X * GameStateController.GameSpeed );

                // customData2.Y is the fade-in clock, capped at 1, and it is used directly as
                // alpha.
                particle.customData2.Y = Math.Min( particle.customData2.Y + deltatime, 1f );
                particle.alpha = particle.customData2.Y;
                // customData holds speed, so energy tracks distance along the beam. Example: beam
                // 800, start at 0.25 (200), speed 400 crosses the end after 1.5 s.
                particle.energy += particle.customData * deltatime;
                if ( particle.energy > beamLength )
                {
                    particle.state = ParticleState.Respawn;
                }
            }

            /// <summary>
            /// Picks a lane by one random fraction used on both edges, places the particle
            /// posInterpX of the way along that lane, and points its velocity along the lane.
            /// </summary>
            void ResetParticlePos( ref ParticleData particle, float posInterpX )
            {
                var barrierPosY = random.Float();
                // Using the same barrierPosY on both edges keeps the start and end points on a
                // matching lane, so the path runs parallel to the beam.
                var particleStart = Matf.CosineInterpolate( startBarrierStart, startBarrierEnd, barrierPosY );
                particle.energy = 0f;

                var particleEnd = Matf.CosineInterpolate( endBarrierStart, endBarrierEnd, barrierPosY );

                float particleSize = random.Float( 20f, 40f );

                particle.transformation = new OBRect2DStruct( 0, 0, 1, 1, 0.5f, 0.5f, 0f, 0f );
                particle.transformation.XScale = particleSize;
                particle.transformation.YScale = particleSize;
                particle.transformation.Position2D = Matf.LinearInterpolate( particleStart, particleEnd, posInterpX );
                var velocityDir = particleEnd - particleStart;
                particle.velocity = velocityDir.ToVector3D( 0 );
                particle.transformation.Angle = -Matf.ToDegrees( velocityDir.Angle );
                // Speed varies ±30% around particleSpeed and is stored in customData for the
                // energy step in ParticleUpdate.
                float speed = particleSpeed * random.Float( 0.7f, 1.3f );
                particle.velocity.Magnitude = speed;
                particle.customData = speed;
                // The stretch factor caps speed at 3000. Example: size 30 at speed 1000 gives
                // 30·1000·0.0015 = 45.
                particle.customData2.X = particleSize * Math.Min( 3000f, speed ) * 0.0015f;
                // Energy starts as the distance already covered, so a particle placed mid-beam
                // respawns after covering only the rest.
                particle.energy = posInterpX * beamLength;
                // Respawned particles appear at full alpha; new ones start at 0 and fade in over
                // one second.
                particle.customData2.Y = ( particle.state == ParticleState.Respawn ) ? 1 : 0;
            }
        }
        #endregion

        #region Theseus Landing
        /// <summary>
        /// The factory sets neither particleCount nor Datas. Callers must assign Datas and then
        /// call SetBoundingShape before bucket init, or the count stays unset.
        /// </summary>
        public static ParticleSystemSettings TheseusLanding( ITexture particleTexture, ITexture particleTextureBlurred )
        {
            var settings = new ParticleSystemSettings_TheseusLanding();
            settings.texture = particleTexture;
            settings.textureBlurred = particleTextureBlurred;
            settings.zBucketCount = 1;
            settings.originPosition = new Vector3D();
            settings.blendSrc = BlendSrc.SrcAlpha;
            settings.blendDest = BlendDest.One;
            settings.useBucketZ = false;
            settings.bucketInitFunc = settings.ParticleSameZBucketInit;
            settings.particleInitFunc = settings.ParticleInit;
            settings.particleUpdateFunc = settings.ParticleUpdate;
            return settings;
        }

        /// <summary>
        /// Tall particles stream across a rectangle the way the beam effect does. They sit at
        /// randomized depth, and their width pulses sinusoidally with the distance travelled.
        /// </summary>
        public class ParticleSystemSettings_TheseusLanding : ParticleSystemSettings
        {
            AdvanceMath.Vector2D startBarrierStart, startBarrierEnd, endBarrierStart, endBarrierEnd;
            AdvanceMath.Vector2D startBarrierStartFade, startBarrierEndFade, endBarrierStartFade, endBarrierEndFade;
            float beamLength;
            float z;
            /// <summary>
            /// Public field that SetBoundingShape and the particle methods read; it must be set
            /// before either runs.
            /// </summary>
            public ParticleSystemSettings_TheseusLanding.Data Datas;

            /// <summary>
            /// The corners are still default here, so beamLength starts at zero until
            /// SetBoundingShape recomputes it.
            /// </summary>
            public ParticleSystemSettings_TheseusLanding()
            {
                beamLength = ( endBarrierStart - startBarrierStart ).Magnitude;
            }

            /// <summary>
            /// Copies the rectangle's corners, depth and length, and derives particleCount from
            /// area times Datas.Density, so Datas has to be assigned first.
            /// </summary>
            public void SetBoundingShape( OBRect2D beamBoundingShape )
            {

                startBarrierStart = beamBoundingShape.UpperLeftCorner;
                startBarrierEnd = beamBoundingShape.LowerLeftCorner;

                endBarrierStart = beamBoundingShape.UpperRightCorner;
                endBarrierEnd = beamBoundingShape.LowerRightCorner;

                // Unlike the beam effect, the fade corners are the same as the full corners; no
                // fade length is applied.
                startBarrierStartFade = beamBoundingShape.UpperLeftCorner;
                startBarrierEndFade = beamBoundingShape.LowerLeftCorner;

                endBarrierStartFade = beamBoundingShape.UpperRightCorner;
                endBarrierEndFade = beamBoundingShape.LowerRightCorner;

                this.z = beamBoundingShape.ZPos;

                beamLength = ( endBarrierStart - startBarrierStart ).Magnitude;

                particleCount = (int)Math.Floor( beamBoundingShape.GetArea() * Datas.Density );
            }

            /// <summary>
            /// Slots get random positions along the beam and are forced Alive, as in the beam
            /// effect.
            /// </summary>
            internal void ParticleSameZBucketInit( ParticleSameZBucket bucket )
            {
                var particles = bucket.Particles;
                particleCount = Math.Min( particleCount, particles.Length );
                for ( int i = 0; i < particleCount; i++ )
                {
                    ParticleInit( ref particles[i] );
                    particles[i].state = ParticleState.Alive;
                }
            }
            internal void ParticleInit( ref ParticleData particle )
            {
                var posInterpX = particle.state == ParticleState.Respawn ? 0f : random.Float();
                ResetParticlePos( ref particle, posInterpX );
            }
            /// <summary>
            /// Movement, fade-in and distance tracking match the beam effect; the width is then
            /// recomputed from a sine.
            /// </summary>
            internal void ParticleUpdate( ref ParticleData particle, float deltatime )
            {
                Vector3D pos = particle.transformation.Position + particle.velocity * deltatime;
                particle.transformation.Position = pos;

                particle.customData2.Y = Math.Min( particle.customData2.Y + deltatime, 1f );
                particle.alpha = particle.customData2.Y;
                particle.energy += particle.customData * deltatime;
                if ( particle.energy > beamLength )
                {
                    particle.state = ParticleState.Respawn;
                }

                // Width is the base size plus WidthSineStrength·sin(phase + distance). Example:
                // base 300, strength 50, and a sine of 1 give 350; a sine of −1 gives 250.
                particle.transformation.XScale = particle.customData2.Z + Datas.WidthSineStrength * (float)Math.Sin( particle.customData2.X + particle.energy ); //sin
            }

            /// <summary>
            /// Places the particle on a random lane at posInterpX along it, with a random size and
            /// depth, and stores the base width and sine phase in customData2.
            /// </summary>
            void ResetParticlePos( ref ParticleData particle, float posInterpX )
            {
                var barrierPosY = random.Float();
                var particleStart = Matf.CosineInterpolate( startBarrierStart, startBarrierEnd, barrierPosY );
                particle.energy = 0f;

                var particleEnd = Matf.CosineInterpolate( endBarrierStart, endBarrierEnd, barrierPosY );

                // Size is drawn between 250 and 500.
                float particleSize = random.Float( 250f, 500f );

                particle.transformation = new OBRect2DStruct( 0, 0, 1, 1, 0.5f, 0.5f, 0f, 0f );
                particle.transformation.XScale = particleSize;
                particle.transformation.YScale = particleSize;

                // A 1×2 local rectangle with its center offset by 1 on Y makes the sprite twice as
                // tall as wide, with the anchor shifted along that axis.
                particle.transformation.Width = 1f;
                particle.transformation.Height = 2f;
                particle.transformation.CenterYOffset = 1f;

                particle.transformation.Position2D = Matf.LinearInterpolate( particleStart, particleEnd, posInterpX );
                // Depth is spread around originPosition.Z by a Gaussian with ZRandomness as its
                // deviation; the factory sets origin to zero.
                particle.transformation.ZPosition = originPosition.Z + Matf.Random.GaussianFloat( 0, Datas.ZRandomness );


                var velocityDir = particleEnd - particleStart;
                particle.velocity = velocityDir.ToVector3D( 0 );
                // The +90° lines the sprite's long Y axis up with the travel direction.
                particle.transformation.Angle = -Matf.ToDegrees( velocityDir.Angle ) + 90f;
                float speed = Datas.Speed * random.Float( 0.7f, 1.3f );
                particle.velocity.Magnitude = speed;
                particle.customData = speed;
                // The same size-times-capped-speed product the beam effect uses for stretch serves
                // here as a per-particle sine phase, so neighbouring particles pulse out of step.
                particle.customData2.X = particleSize * Math.Min( 3000f, speed ) * 0.0015f;
                particle.energy = posInterpX * beamLength;
                particle.customData2.Y = ( particle.state == ParticleState.Respawn ) ? 1 : 0;
                // Stores the starting scale as the base width that the sine in ParticleUpdate
                // oscillates around.
                particle.customData2.Z = particle.transformation.YScale;
            }


            /// <summary>
            /// Both methods hand the whole settings object to the serialization helper. DeSerialize
            /// returns the helper's object instead of filling this one.
            /// </summary>
            public string Serialize()
            {
                var result = TrueEngineSerializableEditableItemHelper.Serialize( this );
                return result;
            }

            public object DeSerialize( string s )
            {
                var result = TrueEngineSerializableEditableItemHelper.DeSerialize( s );
                return result;
            }

            /// <summary>
            /// Tunables for the pulsing-stream effect; it adds no defaults to those of
            /// ParticleSystemSettingsData.
            /// </summary>
            [TrueEngineSerializable("ParticleSystemSettings_TheseusLanding")]
            public class Data : ParticleSystemSettingsData, ITrueEngineSerializableDataType
            {
                public Data()
                {
                }

                [TrueEngineSerializable( "Speed" )]
                public float Speed { get; set; }

                [TrueEngineSerializable( "ZRandomness" )]
                public float ZRandomness { get; set; }

                [TrueEngineSerializable( "Randomness" )]
                public float ColorRandomness { get; set; }

                [TrueEngineSerializable( "Density" )]
                public float Density { get; set; }

                [TrueEngineSerializable( "WidthSineStrength" )]
                public float WidthSineStrength { get; set; }

                [TrueEngineSerializable( "RenderMoment" )]
                public ParticleRenderMoment RenderMoment { get; set; }

                [TrueEngineSerializable( "VelocityRandomness" )]
                public float VelocityRandomness { get; set; }

                [System.ComponentModel.Browsable( false )]
                public bool emits { get; set; }

                public string Serialize()
                {
                    var result = TrueEngineSerializableEditableItemHelper.Serialize( this );
                    return result;
                }

                public object DeSerialize( string s )
                {
                    var result = TrueEngineSerializableEditableItemHelper.DeSerialize( s );
                    return result;
                }
            }
        }
        #endregion

        #region Gravity Flipper
        /// <summary>
        /// Particle count scales with the polygon's area; Math.Abs keeps it non-negative when the
        /// area comes back negative. Example: area −5000 at density 0.01 gives 50.
        /// </summary>
        public static ParticleSystemSettings GravityFlipper( float particleDensity, AdvanceMath.Vector2D[] polygon, ITexture particleTexture, ITexture particleTextureBlurred )
        {
            var settings = new ParticleSystemSettings_GravityFlipper( polygon );
            settings.texture = particleTexture;
            settings.textureBlurred = particleTextureBlurred;
            var area = PolygonMath.CalculateArea( polygon );
            settings.particleCount = (int)Math.Floor( Math.Abs( area ) * particleDensity );
            settings.zBucketCount = 1;
            settings.originPosition = new Vector3D();
            settings.blendSrc = BlendSrc.SrcAlpha;
            settings.blendDest = BlendDest.One;
            settings.useBucketZ = false;
            settings.bucketInitFunc = settings.ParticleSameZBucketInit;
            settings.particleInitFunc = settings.ParticleInit;
            settings.particleUpdateFunc = settings.ParticleUpdate;
            return settings;
        }

        /// <summary>
        /// Particles appear at random points inside a polygon, drift slowly, fade in and out over a
        /// lifetime held in energy, and respawn elsewhere.
        /// </summary>
        public class ParticleSystemSettings_GravityFlipper : ParticleSystemSettings
        {
            AdvanceMath.Vector2D[] polygon; Bounds bounds;
            /// <summary>
            /// Read only when a particle is (re)initialized, so switching it changes lifetime and
            /// stretch for particles spawned afterwards, not for live ones.
            /// </summary>
            public bool IsGravityEffectActivated;

            /// <summary>
            /// Bounds start at their minimum-value reset state and are grown to enclose the
            /// polygon; ResetParticlePos samples inside them.
            /// </summary>
            public ParticleSystemSettings_GravityFlipper( AdvanceMath.Vector2D[] polygon )
            {
                this.polygon = polygon;
                bounds = new Bounds();
                bounds.SetComponentsToMinimumValues();
                PolygonMath.ExpandBounds( bounds, polygon );
            }

            /// <summary>
            /// Live particles are set up at start with random remaining lifetimes, so they do not
            /// all fade together.
            /// </summary>
            internal void ParticleSameZBucketInit( ParticleSameZBucket bucket )
            {
                var particles = bucket.Particles;
                particleCount = Math.Min( particleCount, particles.Length );
                for ( int i = 0; i < particleCount; i++ )
                {
                    ParticleInit( ref particles[i] );
                    particles[i].state = ParticleState.Alive;
                }
            }
            /// <summary>
            /// Lifetime in seconds is 1 on respawn or random 0..1 at start. Both double when the
            /// effect is off, so inactive particles live up to 2 s.
            /// </summary>
            internal void ParticleInit( ref ParticleData particle )
            {
                var posInterpX = particle.state == ParticleState.Respawn ? 1f : random.Float();
                if ( IsGravityEffectActivated == false )
                {
                    posInterpX *= 2f;
                }
                ResetParticlePos( ref particle, posInterpX );
            }
            /// <summary>
            /// Energy counts down as remaining life, and the particle respawns once it goes below
            /// zero.
            /// </summary>
            internal void ParticleUpdate( ref ParticleData particle, float deltatime )
            {
                Vector3D pos = particle.transformation.Position + particle.velocity * deltatime;
                particle.transformation.Position = pos;
                particle.energy -= deltatime;

                // Above 0.9 s remaining, alpha comes from an interpolation on that window scaled
                // by 1.5. Below it, alpha equals the remaining seconds, so the particle fades
                // linearly to zero at death.
                var fadeTime = 0.9f;
                if ( particle.energy > fadeTime )
                {
                    particle.alpha = Matf.LinearInterpolate( fadeTime, 0f, Matf.MinMaxNormalize( particle.energy, fadeTime, 1f ) ) * 1.5f;
                }
                else
                {
                    particle.alpha = particle.energy;
                }

                if ( particle.energy < 0 )
                {
                    particle.state = ParticleState.Respawn;
                }
            }

            /// <summary>
            /// The second parameter is the lifetime to assign, stored directly in energy.
            /// </summary>
            void ResetParticlePos( ref ParticleData particle, float energy )
            {
                Vector2D pos = new Vector2D();
                int i;
                // Rejection sampling with at most 10 tries; if none lands inside the polygon, the
                // last sample from the bounds is used anyway.
                for ( i = 0; i < 10; i++ )
                {
                    pos = Matf.Random.PointInsideBounds( bounds );
                    if ( PolygonMath.ContainsInclusive( polygon, ref pos ) )
                    {
                        break;
                    }
                }
                float particleSize = random.Float( 80f, 120f );

                particle.transformation = new OBRect2DStruct( 0, 0, 1, 1, 0.5f, 0.5f, 0f, 0f );
                particle.transformation.XScale = particleSize * 0.75f;
                // When the effect is active, particles are four times taller than wide (3 vs 0.75
                // of size); otherwise they are square.
                particle.transformation.YScale = particleSize * ( IsGravityEffectActivated ? 3f : 0.75f );

                particle.transformation.Position2D = pos;
                // A small random drift in −10..10 per axis.
                particle.velocity = Matf.Random.Vector3D( -10, 10 );
                particle.energy = energy;
            }
        }
        #endregion

        #region SphereHologram
        /// <summary>
        /// The texture is taken from data.Texture once, here, at creation.
        /// </summary>
        public static ParticleSystemSettings_SphereHologram SphereHologram( int particleCount, Vector3D position, ParticleSystemSettings_SphereHologram.Data data )
        {
            var settings = new ParticleSystemSettings_SphereHologram();
            settings.particleCount = particleCount;
            settings.originPosition = position;
            settings.texture = data.Texture;
            settings.Datas = data;
            settings.zBucketCount = 1;
            settings.blendSrc = BlendSrc.SrcAlpha;
            settings.blendDest = BlendDest.One;
            settings.useBucketZ = false;
            settings.bucketInitFunc = settings.ParticleSameZBucketInit;
            settings.particleInitFunc = settings.ParticleInit;
            settings.particleUpdateFunc = settings.ParticleUpdate;
            return settings;
        }

        /// <summary>
        /// Each particle orbits a vertical axis through the origin on a circle whose radius and
        /// height come from a random point on a sphere-like shell. Particles with greater depth are
        /// scaled up.
        /// </summary>
        public class ParticleSystemSettings_SphereHologram : ParticleSystemSettings
        {
            public ParticleSystemSettings_SphereHologram.Data Datas { get; set; }

            /// <summary>
            /// The slots up to particleCount are rebuilt and placed right away.
            /// </summary>
            internal void ParticleSameZBucketInit( ParticleSameZBucket bucket )
            {
                var particles = bucket.Particles;
                particleCount = Math.Min( particleCount, particles.Length );
                for ( int i = 0; i < particleCount; i++ )
                {
                    particles[i] = new ParticleData( false );
                    ParticleInit( ref particles[i] );
                }
            }
            /// <summary>
            /// One random fraction picks both the radius, between minRadius and maxRadius, and the
            /// speed blend between center and edge values, so radius and speed are linked.
            /// </summary>
            internal void ParticleInit( ref ParticleData particle )
            {
                float speedInterpolationStep = Matf.Random.Float();
                // Example: radius range 10..50 at fraction 0.5 gives 30.
                float currentRadius = Matf.LinearInterpolate( Datas.minRadius, Datas.maxRadius, speedInterpolationStep );
                // f is the normalized height on the sphere; sphereCoverage limits it to
                // ±sphereCoverage.
                float f = Matf.Random.Float( -1, 1 ) * Datas.sphereCoverage; //-1 to 1
                // The orbit radius at height f is √(1−f²)·radius. Example: f 0.6 with radius 30
                // gives an orbit of 24 at height 18. A sphereCoverage above 1 can make the square
                // root argument negative and the result NaN.
                float y = (float)Math.Sqrt( 1 - ( f * f ) ) * currentRadius;

                particle.customData2.Y = y;
                particle.customData = f * currentRadius;
                // customData2.X is the orbit angle in radians, starting at a random point on the
                // circle.
                particle.customData2.X = Matf.Random.Float( 0, (float)( Math.PI * 2 ) );

                // Speed and its deviation blend from the center values to the edge values with the
                // same fraction as the radius, then a Gaussian draw gives the angular speed in
                // radians per second.
                float currentSpeed = Matf.LinearInterpolate( Datas.speed, Datas.speedOnEdge, speedInterpolationStep );
                float currentSpeedDeviation = Matf.LinearInterpolate( Datas.speedDeviation, Datas.speedDeviationOnEdge, speedInterpolationStep );

                float randomSpeed = Matf.Random.GaussianFloat( currentSpeed, currentSpeedDeviation );
                particle.customData2.Z = randomSpeed;

                particle.transformation.XScale = Datas.particleSizeX;
                particle.transformation.YScale = Datas.particleSizeY;

                particle.state = ParticleState.Alive;

                // A zero-time update places the particle on its orbit and sets its scale right
                // away.
                ParticleUpdate( ref particle, 0 );
            }
            /// <summary>
            /// Advances the orbit angle and converts it to X/Z around the origin, with the height
            /// fixed on Y.
            /// </summary>
            internal void ParticleUpdate( ref ParticleData particle, float deltatime )
            {
                particle.customData2.X += deltatime * particle.customData2.Z;
                // A single subtraction of 2π keeps the angle bounded for positive speeds while sin
                // and cos are unaffected.
                if ( particle.customData2.X > (float)( Math.PI * 2 ) )
                {
                    particle.customData2.X -= (float)( Math.PI * 2 );
                }
                // Cos drives depth and sin drives X, so the particle circles in the X–Z plane.
                particle.transformation.ZPosition = originPosition.Z + particle.customData2.Y * (float)Math.Cos( particle.customData2.X );
                particle.transformation.Position2D.X = originPosition.X + particle.customData2.Y * (float)Math.Sin( particle.customData2.X );
                particle.transformation.Position2D.Y = originPosition.Y + particle.customData;

                // Depth is measured against the renderer's depth-of-field distance, clamped at 0.
                // Example: Z 50 against 100 gives 0.5, so the size becomes 1 + 4·0.5 = 3 times the
                // base.
                float dofFac = Math.Max( 0, particle.transformation.ZPosition / GraphicsManager.Renderer.PostFxBlurDepthOfField );
                float dofScale = 4;
                particle.transformation.XScale = Datas.particleSizeX + dofScale * Datas.particleSizeX * dofFac;
                particle.transformation.YScale = Datas.particleSizeY + dofScale * Datas.particleSizeY * dofFac;
            }

            /// <summary>
            /// Serializable tunables for the orbit effect. The serialized keys say Center where the
            /// properties say speed and speedDeviation.
            /// </summary>
            [TrueEngineSerializable("ParticleSystemSettings_SphereHologram")]
            public class Data : ParticleSystemSettingsData, ITrueEngineSerializableDataType
            {
                [TrueEngineSerializable( "SpeedOnCenter" )]
                public float speed { get; set; }

                [TrueEngineSerializable( "SpeedDeviationOnCenter" )]
                public float speedDeviation { get; set; }

                [TrueEngineSerializable( "SpeedOnEdge" )]
                public float speedOnEdge { get; set; }

                [TrueEngineSerializable( "SpeedDeviationOnEdge" )]
                public float speedDeviationOnEdge { get; set; }

                [TrueEngineSerializable( "MinRadius" )]
                public float minRadius { get; set; }

                [TrueEngineSerializable( "MaxRadius" )]
                public float maxRadius { get; set; }

                [TrueEngineSerializable( "TrailLengthMult" )]
                public float trailLengthMult { get; set; }

                [TrueEngineSerializable( "SphereCoverage" )]
                public float sphereCoverage { get; set; }

                [TrueEngineSerializable( "ParticleSizeX" )]
                public float particleSizeX { get; set; }

                [TrueEngineSerializable( "ParticleSizeY" )]
                public float particleSizeY { get; set; }

                public string Serialize()
                {
                    var result = TrueEngineSerializableEditableItemHelper.Serialize( this );
                    return result;
                }

                public object DeSerialize( string s )
                {
                    var result = TrueEngineSerializableEditableItemHelper.DeSerialize( s );
                    return result;
                }
            }
        }
        #endregion

        #region Flock
        /// <summary>
        /// Builds the second orbit effect, wired like the first but with its own Data type.
        /// </summary>
        public static ParticleSystemSettings_Flock Flock( int particleCount, Vector3D position, ParticleSystemSettings_Flock.Data data )
        {
            var settings = new ParticleSystemSettings_Flock();
            settings.particleCount = particleCount;
            settings.originPosition = position;
            settings.texture = data.Texture;
            settings.Datas = data;
            settings.zBucketCount = 1;
            settings.blendSrc = BlendSrc.SrcAlpha;
            settings.blendDest = BlendDest.One;
            settings.useBucketZ = false;
            settings.bucketInitFunc = settings.ParticleSameZBucketInit;
            settings.particleInitFunc = settings.ParticleInit;
            settings.particleUpdateFunc = settings.ParticleUpdate;
            return settings;
        }

        /// <summary>
        /// Uses the same orbit model as the sphere effect: a linked radius and speed draw, circular
        /// motion in the X–Z plane around the origin, and depth-based scaling.
        /// </summary>
        public class ParticleSystemSettings_Flock : ParticleSystemSettings
        {
            public ParticleSystemSettings_Flock.Data Datas { get; set; }

            /// <summary>
            /// Rebuilds and places only the first particleCount slots, after clamping to the bucket
            /// size.
            /// </summary>
            internal void ParticleSameZBucketInit( ParticleSameZBucket bucket )
            {
                var particles = bucket.Particles;
                particleCount = Math.Min( particleCount, particles.Length );
                for ( int i = 0; i < particleCount; i++ )
                {
                    particles[i] = new ParticleData( false );
                    ParticleInit( ref particles[i] );
                }
            }
            /// <summary>
            /// One random fraction sets both the radius and the center-to-edge speed blend; the
            /// particle is placed at once with a zero-time update.
            /// </summary>
            internal void ParticleInit( ref ParticleData particle )
            {
                float speedInterpolationStep = Matf.Random.Float();
                float currentRadius = Matf.LinearInterpolate( Datas.minRadius, Datas.maxRadius, speedInterpolationStep );
                float f = Matf.Random.Float( -1, 1 ) * Datas.sphereCoverage; //-1 to 1
                float y = (float)Math.Sqrt( 1 - ( f * f ) ) * currentRadius;

                particle.customData2.Y = y;
                particle.customData = f * currentRadius;
                particle.customData2.X = Matf.Random.Float( 0, (float)( Math.PI * 2 ) );

                float currentSpeed = Matf.LinearInterpolate( Datas.speed, Datas.speedOnEdge, speedInterpolationStep );
                float currentSpeedDeviation = Matf.LinearInterpolate( Datas.speedDeviation, Datas.speedDeviationOnEdge, speedInterpolationStep );

                float randomSpeed = Matf.Random.GaussianFloat( currentSpeed, currentSpeedDeviation );
                particle.customData2.Z = randomSpeed;

                particle.transformation.XScale = Datas.particleSizeX;
                particle.transformation.YScale = Datas.particleSizeY;

                particle.state = ParticleState.Alive;

                ParticleUpdate( ref particle, 0 );
            }
            /// <summary>
            /// Same rules as the sphere effect: the angle wraps once past 2π, and the scale grows
            /// fourfold per unit of depth over the depth-of-field distance.
            /// </summary>
            internal void ParticleUpdate( ref ParticleData particle, float deltatime )
            {
                particle.customData2.X += deltatime * particle.customData2.Z;
                if ( particle.customData2.X > (float)( Math.PI * 2 ) )
                {
                    particle.customData2.X -= (float)( Math.PI * 2 );
                }
                particle.transformation.ZPosition = originPosition.Z + particle.customData2.Y * (float)Math.Cos( particle.customData2.X );
                particle.transformation.Position2D.X = originPosition.X + particle.customData2.Y * (float)Math.Sin( particle.customData2.X );
                particle.transformation.Position2D.Y = originPosition.Y + particle.customData;

                float dofFac = Math.Max( 0, particle.transformation.ZPosition / GraphicsManager.Renderer.PostFxBlurDepthOfField );
                float dofScale = 4;
                particle.transformation.XScale = Datas.particleSizeX + dofScale * Datas.particleSizeX * dofFac;
                particle.transformation.YScale = Datas.particleSizeY + dofScale * Datas.particleSizeY * dofFac;
            }

            /// <summary>
            /// Serializable tunables for the second orbit effect, with the same keys as the sphere
            /// effect's Data.
            /// </summary>
            [TrueEngineSerializable("ParticleSystemSettings_Flock")]
            public class Data : ParticleSystemSettingsData, ITrueEngineSerializableDataType
            {
                [TrueEngineSerializable( "SpeedOnCenter" )]
                public float speed { get; set; }

                [TrueEngineSerializable( "SpeedDeviationOnCenter" )]
                public float speedDeviation { get; set; }

                [TrueEngineSerializable( "SpeedOnEdge" )]
                public float speedOnEdge { get; set; }

                [TrueEngineSerializable( "SpeedDeviationOnEdge" )]
                public float speedDeviationOnEdge { get; set; }

                [TrueEngineSerializable( "MinRadius" )]
                public float minRadius { get; set; }

                [TrueEngineSerializable( "MaxRadius" )]
                public float maxRadius { get; set; }

                [TrueEngineSerializable( "TrailLengthMult" )]
                public float trailLengthMult { get; set; }

                [TrueEngineSerializable( "SphereCoverage" )]
                public float sphereCoverage { get; set; }

                [TrueEngineSerializable( "ParticleSizeX" )]
                public float particleSizeX { get; set; }

                [TrueEngineSerializable( "ParticleSizeY" )]
                public float particleSizeY { get; set; }

                public string Serialize()
                {
                    var result = TrueEngineSerializableEditableItemHelper.Serialize( this );
                    return result;
                }

                public object DeSerialize( string s )
                {
                    var result = TrueEngineSerializableEditableItemHelper.DeSerialize( s );
                    return result;
                }
            }
        }
        #endregion
    }

}
