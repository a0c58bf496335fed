/*
 * Level-wide controller entity. It holds each level's editable start settings (sun, post-effects,
 * clip planes, gravity, vacuum, fades, sky and player options) next to runtime flags that gate
 * what the player may do. The constructor loads defaults and then marks the entity as outside the
 * level, always updated and always rendered. Each Update pushes the start gravity into the physics
 * core, steps physics and then runs the base update. The game-flow methods are empty virtual hooks
 * or return null or 0 until a subclass overrides them. The IPolygonEntity members forward to
 * MapPoly.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;
using CSTimer = System.Timers.Timer;
using System.ComponentModel;
using System.Reflection;
using System.Threading;

namespace TE
{
    [Editable("LevelHeader", UserAddable = false)]
    [Obfuscation(Feature = "properties renaming")]
    public class GameControllerBase : Entity, IPolygonEntity
    {
        public bool ForceSlowmotion;
        public float ForcedSlowmotionSpeed;
        public float ForcedSlowmotionInterpolationSpeed;

        public bool IsCutsceneAudioListenerEnabled;

        public string CurrentLevelName { get; protected set; }

        public bool playerCanMove = true;
        public bool CanUseDoors = true;
        public bool IsPdaUsable = true;
        public bool IsSlowmotionUsable = true;
        public bool CanInteractMachines = true;
        public bool CanRestartOnDeath = true;


        public int numberOfClonesAvailable = 4;

        public float PostFxSaturationFinalMultiplier = 1;

        public float PostFxNoiseFinalBlendAmount;

        public float PostFxGlitchAmountFinalMultiplier = 1;

        public ValueAdditionCombiner PostFxGlitchAmount = new ValueAdditionCombiner();

        public float VoiceReverbDry = 0.7f;
        public float VoiceReverbWet = 0.2f;

        public bool TextlogCloseTrigger;

        public GameControllerBase()
        {
            // Defaults are assigned first, so any value set afterwards replaces them.
            SetDefaultInfoState();

            IsPartOfLevel = false;
            // Sets the largest possible Z value for this entity.
            ZPosition = float.MaxValue;
            isUpdatedAlways = true;
            isRenderedAlways = true;
        }

        [Editable("LevelCreator")]
        [Category("Metadata")]
        public string LevelCreator { get; set; }
        /// <summary>
        /// Unlike its neighbours, this has no Editable attribute and can only be set from within
        /// the assembly.
        /// </summary>
        public int LevelVersion { get; internal set; }

        [Editable("TextureKeys")]
        public SerializableStringList NeededTextureKeys { get; set; }

        /// <summary>
        /// Only the three float components carry Editable. This property builds a vector from them
        /// and splits an assigned vector back into them, so (0, 0, -12800) stores X 0, Y 0 and Z
        /// -12800.
        /// </summary>
        public Vector3D StartSunPosition
        {
            get
            {
                return new Vector3D(StartSunPositionX, StartSunPositionY, StartSunPositionZ);
            }
            set
            {
                StartSunPositionX = value.X;
                StartSunPositionY = value.Y;
                StartSunPositionZ = value.Z;
            }
        }

        [Editable("StartSunPositionX")]
        public float StartSunPositionX { get; set; }

        [Editable("StartSunPositionY")]
        public float StartSunPositionY { get; set; }

        [Editable("StartSunPositionZ")]
        public float StartSunPositionZ { get; set; }


        [Editable("StartSunRadius")]
        public float StartSunRadius { get; set; }

        [Editable("StartSunColor")]
        public ColorF StartSunColor { get; set; }

        [Editable("StartPostFxSaturation")]
        public float StartPostFxSaturation { get; set; }

        [Editable("StartPostFxRedIB")]
        public float StartPostFxRedIB { get; set; }

        [Editable("StartPostFxRedIW")]
        public float StartPostFxRedIW { get; set; }

        [Editable("StartPostFxGreenIB")]
        public float StartPostFxGreenIB { get; set; }

        [Editable("StartPostFxGreenIW")]
        public float StartPostFxGreenIW { get; set; }

        [Editable("StartPostFxBlueIB")]
        public float StartPostFxBlueIB { get; set; }

        [Editable("StartPostFxBlueIW")]
        public float StartPostFxBlueIW { get; set; }

        [Editable("StartPostFxBlurFocalPoint")]
        public float StartPostFxBlurFocalPoint { get; set; }

        [Editable("StartPostFxBlurDOF")]
        public float StartPostFxBlurDOF { get; set; }

        [Editable("StartPostFxBlurSpread")]
        public float StartPostFxBlurSpread { get; set; }

        [Editable("StartPostFxBlurInfinity")]
        public float StartPostFxBlurInfinity { get; set; }

        [Editable("StartPostFxBloomThreshold")]
        public float StartPostFxBloomThreshold { get; set; }

        [Editable("StartPostFXLightshaftType")]
        public LightshaftType StartPostFXLightshaftType { get; set; }

        [Editable("StartPostFxLightshaftsEnabled")]
        public bool StartPostFxLightshaftsEnabled { get; set; }

        [Editable("StartPostFxLightshaftExposure")]
        public float StartPostFxLightshaftExposure { get; set; }

        [Editable("StartPostFxLightshaftDecay")]
        public float StartPostFxLightshaftDecay { get; set; }

        [Editable("StartPostFxLightshaftDensity")]
        public float StartPostFxLightshaftDensity { get; set; }

        [Editable("StartPostFxLightshaftTextureWrappingMode")]
        public TextureWrappingMode StartPostFxLightshaftTextureWrappingMode { get; set; }

        [Editable("GamepadScreenshakeRumbleThreshold")]
        public float GamepadScreenshakeRumbleThreshold { get; set; }

        [Editable("ZNear")]
        public float ZNear { get; set; }

        [Editable("ZFar")]
        public float ZFar { get; set; }

        /// <summary>
        /// Composite view over StartGravityX and StartGravityY, like StartSunPosition. Assigning
        /// (0, 16) stores X 0 and Y 16.
        /// </summary>
        public Vector2D StartGravity
        {
            get
            {
                return new Vector2D( StartGravityX, StartGravityY );
            }
            set
            {
                StartGravityX = value.X;
                StartGravityY = value.Y;
            }
        }

        [Editable("StartGravityX")]
        public float StartGravityX { get; set; }

        [Editable("StartGravityY")]
        public float StartGravityY { get; set; }

        [Editable("StartVacuum")]
        public bool StartVacuum { get; set; }

        [Editable("StartSemiVacuum")]
        public bool StartSemiVacuum { get; set; }

        [Editable("FadeInTime")]
        public float FadeInTime { get; set; }

        [Editable("FadeOutTime")]
        public float FadeOutTime { get; set; }

        [Editable("SkyImageKey")]
        public string SkyImageKey { get; set; }

        [Editable("HasNoSwapper")]
        public bool HasNoSwapper { get; set; }

        [Editable("HitScanSwapperEnabled")]
        public bool HitScanSwapperEnabled { get; set; }


        [Editable("PlayerHasRescueSpacesuit")]
        public bool PlayerHasRescueSpacesuit { get; set; }


        [Editable("DontPlayVoiceovers")]
        public bool DontPlayVoiceovers { get; set; }

        /// <summary>
        /// Hidden from property grids by Browsable(false). The IPolygonEntity members below call
        /// into it with no null check, so it must be assigned before they are used.
        /// </summary>
        [Editable("MapPoly")]
        [Browsable(false)]
        public Polygon2D MapPoly { get; set; }

        public bool DebugSunEnabled { get; set; }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Gravity is copied in on every update, so edits to StartGravityX or StartGravityY
            // apply on the next frame, and any other value in Core.Gravity is overwritten here.
            PhysicsManager.Core.Gravity = StartGravity;
            // Physics is stepped with deltaTime, not realDeltaTime, and before the base update
            // runs.
            PhysicsManager.Core.Update( deltaTime );
            base.Update(deltaTime, realDeltaTime);
        }

        /// <summary>
        /// Empty in this class, as are the other void hooks below. A subclass that needs behaviour
        /// on restart, start, pause or end overrides them.
        /// </summary>
        public virtual void Restart()
        {
        }

        public virtual void OnLevelStart()
        {
        }

        public virtual void OnReturnFromPause()
        {
        }

        public virtual void OnLevelEnd()
        {
        }

        public virtual void Pause()
        {
        }

        /// <summary>
        /// Returns null unless overridden, so callers must handle a missing player entity.
        /// </summary>
        public virtual Entity GetPlayerEntity()
        {
            return null;
        }

        /// <summary>
        /// Returns null unless overridden, so no character is created and the arguments go unused.
        /// </summary>
        public virtual IScriptableCharacter SpawnNPC(float x, float y, bool hasItem, bool hasFaceLight, string customTextureNamePrefix)
        {
            return null;
        }

        public virtual void SetCharacterIsTracked(IScriptableCharacter character, bool isTracked)
        {
        }

        public virtual void SetCamShakeAmount(float posShake, float rotShake)
        {
        }

        public virtual void SetCamPosition(Vector3D pos)
        {
        }

        public virtual void SetCameraControllable(bool isControllable)
        {
        }

        public virtual void GenerateMapGeometryObstacles()
        {
        }

        public virtual void SaveIncludingPlayerPosition()
        {
        }

        /// <summary>
        /// Returns 0 unless overridden.
        /// </summary>
        public virtual float GetVoiceoverVolume()
        {
            return 0;
        }

        public virtual void SetChangeLevelDataForFadeOut(PlayerSpawnInfo spawnInfo)
        {
        }

        public virtual void FadeOut()
        {
        }

        public virtual void FadeOut(float fadeOutTime)
        {
        }

        /// <summary>
        /// Returns null unless overridden, so no path is resolved for any level name.
        /// </summary>
        public virtual string GetLevelFilePath(string levelName)
        {
            return null;
        }

        /// <summary>
        /// Replaces the stored keys with textureKeys in enumeration order, reusing the existing
        /// list when there is one. Duplicates are kept. Given a list holding a and b, a call with c
        /// leaves only c. A null textureKeys throws at the foreach after the list has already been
        /// cleared.
        /// </summary>
        internal void SetTextureKeys(IEnumerable<string> textureKeys)
        {
            if (NeededTextureKeys == null)
            {
                NeededTextureKeys = new SerializableStringList();
            }
            else
            {
                NeededTextureKeys.Items.Clear();
            }

            foreach (var key in textureKeys)
            {
                NeededTextureKeys.Items.Add(key);
            }
        }

        /// <summary>
        /// Start values for a new controller. StartSunPosition and StartGravity are assigned
        /// through their composite setters, so the component floats get the values.
        /// </summary>
        private void SetDefaultInfoState()
        {
            StartSunPosition = new Vector3D(0, 0, -12800);
            StartSunRadius = 55000;
            StartSunColor = new ColorF(.5f, .5f, .5f, 1);
            StartPostFxSaturation = 0.9f;
            StartPostFxRedIB = 0.1f;
            StartPostFxRedIW = 0.95f;
            StartPostFxGreenIB = 0.05f;
            StartPostFxGreenIW = 0.9f;
            StartPostFxBlueIB = 0;
            StartPostFxBlueIW = 0.95f;
            StartPostFxBlurFocalPoint = 0;
            StartPostFxBlurDOF = 250;
            StartPostFxBlurSpread = 1;
            StartPostFxBlurInfinity = 1;
            StartPostFxBloomThreshold = 1.646f;
            StartPostFXLightshaftType = LightshaftType.Bloom20;
            StartPostFxLightshaftsEnabled = false;
            StartPostFxLightshaftDecay = 1;
            StartPostFxLightshaftDensity = 1.2f;
            StartPostFxLightshaftExposure = 2.3f;
            StartPostFxLightshaftTextureWrappingMode = TextureWrappingMode.ClampToBorder;
            ZNear = 65;
            ZFar = 64000;
            // Stores StartGravityX = 0 and StartGravityY = 16.
            StartGravity = new Vector2D(0, 16f);
            StartVacuum = false;
            FadeInTime = 1.5f;
            FadeOutTime = 1;
            SkyImageKey = "";
        }

        #region IPolygonEntity Members

        /// <summary>
        /// Inserts at index at of MapPoly. Range checks are left to Polygon2D.
        /// </summary>
        public void AddVertice(Vector2D pos, int at)
        {
            MapPoly.AddVertice(pos, at);
        }

        public void RemoveVertice(int at)
        {
            MapPoly.RemoveVertice(at);
        }

        /// <summary>
        /// Reads the count straight from MapPoly's vertex list.
        /// </summary>
        [Browsable(false)]
        public int VerticeCount
        {
            get
            {
                return MapPoly.vertices.Count;
            }
        }

        /// <summary>
        /// Nothing is cached here: TransformedVertices reads MapPoly on every access, so there is
        /// nothing to refresh.
        /// </summary>
        public void UpdatePoly()
        {
        }

        public Polygon2D Polygon2D
        {
            get 
            {
                return MapPoly;
            }
        }

        /// <summary>
        /// Returns MapPoly's own vertices with no position or rotation applied.
        /// </summary>
        public Vector2D[] TransformedVertices
        {
            get
            {
                return MapPoly.ToArray();
            }
        }

        /// <summary>
        /// This flag and the two after it are constant false, whatever MapPoly holds.
        /// </summary>
        public bool AffectsMapPoly
        {
            get
            {
                return false;
            }
        }

        public bool SubstractedFromMapPolygon
        {
            get
            {
                return false;
            }
        }

        public bool IsVisibleInMapIfPlayerNotInSameRoom
        {
            get
            {
                return false;
            }
        }
        public void DebugRender(ColorF color)
        {
        }


        /// <summary>
        /// Always null: the controller has no extra polygon data.
        /// </summary>
        public PolygonEntityData PolygonEntityExtraData
        {
            get { return null; }
        }

        #endregion


    }
}
