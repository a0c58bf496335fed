/*
 * Models a scene light whose colour, intensity and fog-intensity setters each rebuild three cached
 * colour products that the rest of the engine reads through the internal colour properties. Init
 * must run first with the game controller: it applies the secondary look at once if the progress
 * key is already recorded, and a brightness master collects the other lights of its group as
 * children. Each frame, Update picks at most one of fading, blinking or waving, then applies the
 * progress-key blend or proximity switching and passes the resulting modifier to UpdateBrightness.
 * UpdateBrightness adds waving and voice volume, refreshes the cached colours and forwards the
 * modifier to any children. OnProgressChanged records the current look and sets the flag that
 * makes Update blend toward the secondary values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using AdvanceMath;
using TE.Graphics;

namespace TE
{
	/// <summary>
	/// The cached colours depend on color, intensity, fadeIntensity and fogIlluminationIntensity
	/// together, so every setter that changes one of these recomputes all of them.
	/// </summary>
	[TypeConverter(typeof(PropertySorter))]
	[Obfuscation(Feature = "properties renaming")]
	public class Light : ScaleModifiesRadiusInEditorEntity, ITriggable, IProgressChangeListener, ITransformationAttachable, IFadeable, IBrightnessChild, IInitializable
	{
		#region Properties

		[Editable("Color")]
		[PropertyOrder(0)]
		[Description("The light's diffuse color.")]
		[Category("Light")]
		[Editor(typeof(ColorFEditorController), typeof(UITypeEditor))]
		public ColorF Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
				// Builds the unclamped RGBA vector and scales all four channels, alpha included,
				// by intensity: colour (1, 0.5, 0, 1) with intensity 2 gives (2, 1, 0, 2).
				colorMultipliedByIntensity.X = color.R;
				colorMultipliedByIntensity.Y = color.G;
				colorMultipliedByIntensity.Z = color.B;
				colorMultipliedByIntensity.W = color.A;
				colorMultipliedByIntensity *= intensity;
				// This version also includes the fade; UpdateBrightness later overwrites it with
				// its own modifier and the shadow-caster factor.
				realColorMultipliedByIntensity = fadeIntensity * colorMultipliedByIntensity;
				// The clamped colour keeps the colour's alpha and scales only RGB, by fog × fade ×
				// min(intensity, 1): with intensity 2, fade 1 and fog 0.5 the factor is 0.5, so
				// (1, 0.5, 0) becomes (0.5, 0.25, 0).
				clampedRealColorMultipliedByIntensity = color;
				float clampedIntensity = fogIlluminationIntensity * fadeIntensity * Math.Min(intensity, 1f);
				clampedRealColorMultipliedByIntensity.R *= clampedIntensity;
				clampedRealColorMultipliedByIntensity.G *= clampedIntensity;
				clampedRealColorMultipliedByIntensity.B *= clampedIntensity;
			}
		}

		/// <summary>
		/// Same recomputation as Color. An intensity above 1 brightens the unclamped vector, but
		/// the clamped colour caps its factor at 1.
		/// </summary>
		[Editable("Intensity")]
		[PropertyOrder(1)]
		[Category("Light")]
		public float Intensity
		{
			get
			{
				return intensity;
			}
			set
			{
				intensity = value;
				colorMultipliedByIntensity.X = color.R;
				colorMultipliedByIntensity.Y = color.G;
				colorMultipliedByIntensity.Z = color.B;
				colorMultipliedByIntensity.W = color.A;
				colorMultipliedByIntensity *= intensity;
				realColorMultipliedByIntensity = fadeIntensity * colorMultipliedByIntensity;
				clampedRealColorMultipliedByIntensity = color;
				float clampedIntensity = fogIlluminationIntensity * fadeIntensity * Math.Min(intensity, 1f);
				clampedRealColorMultipliedByIntensity.R *= clampedIntensity;
				clampedRealColorMultipliedByIntensity.G *= clampedIntensity;
				clampedRealColorMultipliedByIntensity.B *= clampedIntensity;
			}
		}

		[Editable("FogIlluminationIntensity", DefaultValue = 1f)]
		[PropertyOrder(2)]
		[Category("Light")]
		public float FogIlluminationIntensity
		{
			get
			{
				return fogIlluminationIntensity;
			}
			set
			{
				// The value is bounded by Matf.ClampToZeroOneRange before it enters the clamped
				// colour product below.
				fogIlluminationIntensity = Matf.ClampToZeroOneRange(value);
				colorMultipliedByIntensity.X = color.R;
				colorMultipliedByIntensity.Y = color.G;
				colorMultipliedByIntensity.Z = color.B;
				colorMultipliedByIntensity.W = color.A;
				colorMultipliedByIntensity *= intensity;
				realColorMultipliedByIntensity = fadeIntensity * colorMultipliedByIntensity;
				clampedRealColorMultipliedByIntensity = color;
				float clampedIntensity = fogIlluminationIntensity * fadeIntensity * Math.Min(intensity, 1f);
				clampedRealColorMultipliedByIntensity.R *= clampedIntensity;
				clampedRealColorMultipliedByIntensity.G *= clampedIntensity;
				clampedRealColorMultipliedByIntensity.B *= clampedIntensity;
			}
		}

		/// <summary>
		/// In the code, a matching key moves the light to ColorSecondary, IntensitySecondary and
		/// FogIlluminationIntensitySecondary, so the light goes dark only if those secondary values
		/// are dark.
		/// </summary>
		[Editable("ProgressKey", DefaultValue = null)]
		[PropertyOrder(3)]
		[Description("The light switches off if this key exists.")]
		[Category("Light")]
		public string ProgressKey
		{
			get;
			set;
		}

		[Editable("SpotInnerAngle", DefaultValue = 0)]
		[PropertyOrder(4)]
		[Category("Light")]
		public float SpotInnerAngle
		{
			get
			{
				return innerAngle;
			}
			set
			{
				innerAngle = value;
				// Caches the cosine of half the full cone angle: 90 degrees gives cos 45° ≈ 0.707
				// and 0 degrees gives 1.
				spotInnerAngleCos = (float)Math.Cos(Matf.ToRadians(value * 0.5f));
			}
		}

		[Editable("SpotOuterAngle", DefaultValue = 0)]
		[PropertyOrder(5)]
		[Category("Light")]
		public float SpotOuterAngle
		{
			get
			{
				return outerAngle;
			}
			set
			{
				outerAngle = value;
				// Same half-angle cosine as the inner angle, kept in spotOuterAngleCos.
				spotOuterAngleCos = (float)Math.Cos(Matf.ToRadians(value * 0.5f));
			}
		}

		[Editable("IlluminatesNormalMaps", DefaultValue = true)]
		[PropertyOrder(6)]
		[Category("Light")]
		public bool IlluminatesNormalMaps
		{
			get;
			set;
		}

		[Editable("IlluminatesFog", DefaultValue = true)]
		[PropertyOrder(7)]
		[Category("Light")]
		public bool IlluminatesFog
		{
			get;
			set;
		}

		[Editable("HasSpecular", DefaultValue = true)]
		[PropertyOrder(8)]
		[Category("Light")]
		public bool HasSpecular
		{
			get
			{
				return hasSpecular;
			}
			set
			{
				hasSpecular = value;
			}
		}

		[Editable("CastsShadows", DefaultValue = true)]
		[PropertyOrder(9)]
		[Category("Light")]
		public bool CastsShadows
		{
			get;
			set;
		}

		/// <summary>
		/// The three secondary values are the target of the progress-key blend in Update and are
		/// applied directly by Init when the key already exists.
		/// </summary>
		[Editable("ColorSecondary")]
		[PropertyOrder(10)]
		[Description("The light's diffuse color after if has been interacted with.")]
		[Category("Light")]
		[Editor(typeof(ColorFEditorController), typeof(UITypeEditor))]
		public ColorF ColorSecondary
		{
			get;
			set;
		}

		[Editable("IntensitySecondary")]
		[PropertyOrder(11)]
		[Category("Light")]
		public float IntensitySecondary
		{
			get;
			set;
		}

		[Editable("FogIlluminationIntensitySecondary")]
		[PropertyOrder(12)]
		[Category("Light")]
		public float FogIlluminationIntensitySecondary
		{
			get;
			set;
		}

		[Editable("TriggerGroupName", DefaultValue = null)]
		[PropertyOrder(13)]
		[Category("Light")]
		public string TriggableGroupName
		{
			get;
			set;
		}
		#endregion

		#region Hiding
		[Editable("za", DefaultValue = 0f)]
		[PropertyOrder(3)]
		[Category("-Transformation")]
		[Description("The entity's rotation around the game worlds Z-axis in degrees.")]
		public override float ZAngle
		{
			get
			{
				return base.ZAngle;
			}
			set
			{
				base.ZAngle = value;
				// Each axis angle writes only its own component of spotDirection, as the sine of
				// that angle in degrees, and leaves the other components as they are: ZAngle 30
				// sets Z to 0.5.
				spotDirection.Z = (float)Math.Sin(Matf.ToRadians(value));
			}
		}
		#endregion

		#region Light Etc
		[Editable("AffectsGetColorCalculations", DefaultValue = true)]
		[Category("LightEtc")]
		public bool AffectsGetColorCalculations
		{
			get
			{
				return affectsGetColorCalculations;
			}
			set
			{
				affectsGetColorCalculations = value;
			}
		}

		[Editable("BrightnessAffectedByShadowCasters", DefaultValue = false)]
		[Category("LightEtc")]
		public bool BrightnessAffectedByShadowCasters
		{
			get
			{
				return brightnessAffectedByShadowCasters;
			}
			set
			{
				brightnessAffectedByShadowCasters = value;
			}
		}

		[Editable("IsTurnedOnOnLevelStart", DefaultValue = true)]
		[Category("LightEtc")]
		public bool IsTurnedOnOnLevelStart
		{
			get
			{
				return isTurnedOnOnLevelStart;
			}
			set
			{
				isTurnedOnOnLevelStart = value;
				// Outside the editor the flag sets the fade fully on or off and rebuilds the
				// caches, so a light that starts off has fade 0 until FadeIn or OnTriggerTrue
				// raises it. In the editor only the flag is stored.
				if (!Globals.inEditor)
				{
					this.fadeIntensity = value ? 1 : 0;
					this.colorMultipliedByIntensity.X = color.R;
					this.colorMultipliedByIntensity.Y = color.G;
					this.colorMultipliedByIntensity.Z = color.B;
					this.colorMultipliedByIntensity.W = color.A;
					this.colorMultipliedByIntensity *= this.intensity;
					this.realColorMultipliedByIntensity = this.fadeIntensity * this.colorMultipliedByIntensity;
					this.clampedRealColorMultipliedByIntensity = this.color;
					float clampedIntensity = fogIlluminationIntensity * fadeIntensity * Math.Min(this.intensity, 1f);
					this.clampedRealColorMultipliedByIntensity.R *= clampedIntensity;
					this.clampedRealColorMultipliedByIntensity.G *= clampedIntensity;
					this.clampedRealColorMultipliedByIntensity.B *= clampedIntensity;
				}
			}
		}

		[Editable("CreatesLensFlares", DefaultValue = false)]
		[Category("LightEtc")]
		public bool CreatesLensFlares
		{
			get;
			set;
		}
		#endregion

		#region Intensity Animation
		[Editable("IsBlinking", DefaultValue = false)]
		[Category("LightIntensityAnimation")]
		public bool IsBlinking
		{
			get
			{
				return isBlinking;
			}
			set
			{
				isBlinking = value;
			}
		}

		/// <summary>
		/// This is the chance per Update that a nearly full-brightness blinking light dips.
		/// </summary>
		[Editable("BlinkingPropability", DefaultValue = 0.01f)]
		[Category("LightIntensityAnimation")]
		public float BlinkingPropability
		{
			get;
			set;
		}

		/// <summary>
		/// UpdateBrightness subtracts (sin + 1) × this value, so the reduction swings between 0 and
		/// twice the amplitude.
		/// </summary>
		[Editable("WavingAmplitudeMultiplier", DefaultValue = 0.5f)]
		[Category("LightIntensityAnimation")]
		public float WavingAmplitude
		{
			get;
			set;
		}

		[Editable("WavingSpeedMultiplier", DefaultValue = 0)]
		[Category("LightIntensityAnimation")]
		public float WavingSpeed
		{
			get;
			set;
		}
		#endregion

		#region Light Proximity Switching Properties

		[Editable("ProximityEnabled", DefaultValue = false)]
		[Category("LightProximity")]
		public bool ProximitySwitchingEnabled
		{
			get;
			set;
		}

		[Editable("ProximityRadius", DefaultValue = 0f)]
		[Category("LightProximity")]
		public float ProximitySwitchingRadius
		{
			get;
			set;
		}

		/// <summary>
		/// These two settings decide which side of the light, measured along each axis, the player
		/// must be on to count as in range.
		/// </summary>
		[Editable("ProximityRequiredX", DefaultValue = ProximitySwitchingRequiredCoordinate.None)]
		[Category("LightProximity")]
		public ProximitySwitchingRequiredCoordinate ProximitySwitchingRequiredCoordinateX
		{
			get;
			set;
		}

		[Editable("ProximityRequiredY", DefaultValue = ProximitySwitchingRequiredCoordinate.None)]
		[Category("LightProximity")]
		public ProximitySwitchingRequiredCoordinate ProximitySwitchingRequiredCoordinateY
		{
			get;
			set;
		}

		[Editable("ProximityFadeInTime", DefaultValue = 0)]
		[Category("LightProximity")]
		public float ProximitySwitchingFadeInTime
		{
			get;
			set;
		}

		[Editable("ProximityFadeOutTime", DefaultValue = 0)]
		[Category("LightProximity")]
		public float ProximitySwitchingFadeOutTime
		{
			get;
			set;
		}

		[Editable("ProximityStayOnDelay", DefaultValue = 0)]
		[Category("LightProximity")]
		public float ProximitySwitchingStayOnDelay
		{
			get;
			set;
		}
		#endregion

		#region Non-Editable Properties
		[Browsable(false)]
		public Vector3D SpotDirection
		{
			get
			{
				return spotDirection;
			}
		}

		/// <summary>
		/// Set on a pooled instance by CopyPropertiesToInstanceAndRegisterItFromPool and cleared by
		/// ReleasePoolInstance.
		/// </summary>
		internal bool CantBeGivenFromPool
		{
			get;
			private set;
		}

		[Browsable(false)]
		public override float XAngle
		{
			get
			{
				return base.XAngle;
			}
			set
			{
				base.XAngle = value;
				this.spotDirection.X = (float)Math.Sin(Matf.ToRadians(value));
			}
		}

		[Browsable(false)]
		public override float YAngle
		{
			get
			{
				return base.YAngle;
			}
			set
			{
				base.YAngle = value;
				this.spotDirection.Y = (float)Math.Sin(Matf.ToRadians(value));
			}
		}

		/// <summary>
		/// Returns the modulated vector (fade, waving, voice and shadow-caster factor), not the raw
		/// colour × intensity.
		/// </summary>
		internal Vector4D ColorMultipliedByIntensity
		{
			get
			{
				return realColorMultipliedByIntensity;
			}
		}

		internal ColorF ClampedRealColorMultipliedByFadeIntensity
		{
			get
			{
				return clampedRealColorMultipliedByIntensity;
			}
		}
		#endregion

		#region Public
		#region Public/Brightness Child/Master Methods
		/// <summary>
		/// The flag is never cleared in this class. Once it is set, Update stops calling
		/// UpdateBrightness for this light, and only the master drives it.
		/// </summary>
		public void MakeBrightnessChild()
		{
			this.isBrightnessChild = true;
		}
		#endregion

		#region Public/Brightness Child/Master Properties
		[Editable("IsMaster", DefaultValue = false)]
		public bool IsBrightnessMaster
		{
			get;
			set;
		}

		[Editable("BrightnessGroup", DefaultValue = "")]
		public string BrightnessGroup
		{
			get;
			set;
		}
		#endregion

		#region Public/Brightness Child/Master//VoiceControlled
		[Editable("IsVoiceControlled", DefaultValue = false)]
		public bool IsVoiceControlled
		{
			get;
			set;
		}

		[Editable("VoiceControlMinThreshold", DefaultValue = 0f)]
		public float VoiceControlMinThreshold
		{
			get;
			set;
		}
		#endregion

		#region Public/Brightness Child/Master//Update
		public void UpdateBrightnessChild(float deltaTime, float brightnessMultiplier)
		{
			// The master's modifier replaces this light's own fade-based value, but this light's
			// waving and voice control still apply on top of it.
			UpdateBrightness(deltaTime, brightnessMultiplier);
		}
		#endregion
		#endregion

		#region Public
		#region Public/Draw
		public override void Draw()
		{

		}
		#endregion

		#region Public/Update
		public override void Update(float deltaTime, float realDeltaTime)
		{
			bool mustUpdate = false;
			// A master starts from its fade so that its children follow that fade. Other lights
			// start from 1 and take in the fade only in the animated branches below.
			float actualIntensity = this.IsBrightnessMaster ? this.fadeIntensity : 1f;
			// At most one of the fade, blink and wave branches runs in a frame, in that order of
			// priority.
			if (fadeState == FadeState.FadingIn)
			{
				if (fadeIntensity < 1)
				{
					// The fade moves by fadeSpeed per unit of deltaTime: with the default 4, a
					// full fade takes 0.25 units.
					fadeIntensity += deltaTime * fadeSpeed;
					fadeIntensity = Math.Min(1f, fadeIntensity);
				}
				else
				{
					fadeIntensity = 1f;
					// The state ends one frame after the limit is reached, on the frame that finds
					// the fade already at 1.
					fadeState = FadeState.None;
				}
				// blinkIntensity is not updated while fading because the blink branch is skipped,
				// so its last value scales the brightness but not the stored fade.
				actualIntensity = fadeIntensity * blinkIntensity;
				mustUpdate = true;
			}
			else if (fadeState == FadeState.FadingOut)
			{
				if (fadeIntensity > 0)
				{
					fadeIntensity -= deltaTime * fadeSpeed;
					fadeIntensity = Math.Max(0f, fadeIntensity);
				}
				else
				{
					fadeIntensity = 0f;
					fadeState = FadeState.None;
				}
				fadeIntensity *= blinkIntensity;
				actualIntensity = fadeIntensity;
				mustUpdate = true;
			}
			else if (isBlinking)
			{
				// A dip can start only from near full brightness (above 0.8). It sets a level
				// between 0 and 0.25 and plays the blink sound at Position. On each later frame,
				// Matf.Random.Bool() decides whether full brightness returns.
				if (blinkIntensity > 0.8 && Matf.Random.Bool(BlinkingPropability))
				{
					blinkIntensity = Matf.Random.Float(0f, 0.25f);
					if (blinkingSound != null)
					{
						SoundManager.PlaySound(blinkingSound, Position, 0.04f, 0.2f);
					}
				}
				else if (Matf.Random.Bool())
				{
					blinkIntensity = 1f;
				}
				actualIntensity *= blinkIntensity * fadeIntensity;
				mustUpdate = true;
			}
			else if (WavingSpeed != 0)
			{
				// The wave itself is applied in UpdateBrightness; this branch only makes sure that
				// call happens.
				actualIntensity *= blinkIntensity * fadeIntensity;
				mustUpdate = true;
			}

			if (currentlyInteractingWithLightConsole)
			{
				if (lightConsoleInteractionInterpolation < 1f)
				{
					// The interpolation grows 1.25 per unit of deltaTime, so the blend from the
					// recorded look to the secondary look takes 0.8 units. Colour is blended
					// linearly and both intensities with cosine easing, and each assignment
					// rebuilds the caches.
					lightConsoleInteractionInterpolation += deltaTime * 1.25f;
					this.Color = Matf.LinearInterpolate(origColor, this.ColorSecondary, lightConsoleInteractionInterpolation);
					this.Intensity = Matf.CosineInterpolate(origIntensity, this.IntensitySecondary, lightConsoleInteractionInterpolation);
					this.FogIlluminationIntensity = Matf.CosineInterpolate(origFogIntensity, this.FogIlluminationIntensitySecondary, lightConsoleInteractionInterpolation);
				}
				else
				{
					this.Color = this.ColorSecondary;
					this.Intensity = this.IntensitySecondary;
					this.FogIlluminationIntensity = this.FogIlluminationIntensitySecondary;
					// currentlyInteractingWithLightConsole is never cleared here, so after the
					// blend ends every Update applies the secondary values again and returns
					// early.
					isInteractedWithLightConsole = true;
				}

				UpdateBrightness(deltaTime, this.Intensity * fadeIntensity);
				// This early return skips proximity switching, shadow-caster easing and the update
				// of intensityModifier for as long as the blend flag is set.
				return;
			}
			else if (ProximitySwitchingEnabled && gameController != null)
			{
				bool inRange = false;
				Entity player = gameController.GetPlayerEntity();
				if (player != null)
				{
					// Distance is measured in 2D. Inside the radius, Greater on an axis needs the
					// player's offset on that axis to be at least 0, and Less needs it to be at
					// most 0: with radius 100, a player 50 units to the left (X offset -50) and X
					// set to Greater counts as out of range.
					Vector2D difference = (player.Position - this.Position).ToVector2D();
					float distance = difference.Magnitude;
					if (distance < this.ProximitySwitchingRadius)
					{
						inRange = true;
						if ((ProximitySwitchingRequiredCoordinateY == ProximitySwitchingRequiredCoordinate.Greater && difference.Y < 0) ||
							(ProximitySwitchingRequiredCoordinateY == ProximitySwitchingRequiredCoordinate.Less && difference.Y > 0) ||
							(ProximitySwitchingRequiredCoordinateX == ProximitySwitchingRequiredCoordinate.Greater && difference.X < 0) ||
							(ProximitySwitchingRequiredCoordinateX == ProximitySwitchingRequiredCoordinate.Less && difference.X > 0))
						{
							inRange = false;
						}
					}
				}
				if (inRange)
				{
					if (proximitySwitchingBrightness < 1f)
					{
						// The rate passed is the reciprocal of the fade-in time, so a longer time
						// gives a slower rise toward 1.
						proximitySwitchingBrightness = Matf.InterpolateTowardsValue(proximitySwitchingBrightness, 1, deltaTime, 1f/this.ProximitySwitchingFadeInTime);
					}
				}
				else
				{
					if (proximitySwitchingBrightness > 0f)
					{
						proximitySwitchingBrightness = Matf.InterpolateTowardsValue(proximitySwitchingBrightness, 0f, deltaTime, 1f/this.ProximitySwitchingFadeOutTime);
					}
				}
				// proximitySwitchingBrightness starts at 0, so a proximity light stays dark until
				// the player first comes into range.
				actualIntensity *= proximitySwitchingBrightness;
				mustUpdate = true;
			}

			if (brightnessAffectedByShadowCasters)
			{
				// Eases toward the internal target shadowCasterAffectedBrightness at rate 12,
				// using realDeltaTime rather than deltaTime.
				shadowCasterAffectedBrightnessFinal = Matf.InterpolateTowardsValue(shadowCasterAffectedBrightnessFinal, shadowCasterAffectedBrightness,realDeltaTime, 12f);
				mustUpdate = true;
			}

			// A master refreshes on every frame so its children keep receiving the modifier. A
			// child is skipped because its master drives it.
			if (mustUpdate || this.IsBrightnessMaster)
			{
				if (!isBrightnessChild)
				{
					UpdateBrightness(deltaTime, actualIntensity);
				}
			}
			// Stored so that OnProgressChanged can record the current brightness as the start of a
			// blend.
			this.intensityModifier = actualIntensity;
		}
		#endregion

		#region Public/SetFadedOut
		public void SetFadedOut()
		{
			// Zeroes the fade and both output caches, then runs Update with zero time so that any
			// active branch recomputes with fade 0 at once.
			fadeIntensity = 0f;
			clampedRealColorMultipliedByIntensity = this.color;
			float clampedIntensity = fadeIntensity * Math.Max(intensity, 1f);
			clampedRealColorMultipliedByIntensity.R *= clampedIntensity;
			clampedRealColorMultipliedByIntensity.G *= clampedIntensity;
			clampedRealColorMultipliedByIntensity.B *= clampedIntensity;
			realColorMultipliedByIntensity = fadeIntensity * colorMultipliedByIntensity;
			Update(0, 0);
		}
		#endregion

		#region Public/Lights/Methods
		public void ResetWaveSineSeed()
		{
			// Restarts the wave at phase 0, where sin + 1 is 1, so the next reduction is exactly
			// WavingAmplitude.
			waveSineSeed = 0;
		}

		public void SetShadowBufferRange(int index, int shadowVerticeCount)
		{
			shadowBufferIndex = index;
			shadowBufferVerticeCount = shadowVerticeCount;
		}

		/// <summary>
		/// MemberwiseClone copies fields shallowly. The draw list is then rebuilt as a new list
		/// holding the same items, and the shadow polygon and depth lists are replaced with new
		/// lists holding the current contents.
		/// </summary>
		public Light GetCopy()
		{
			Light copy = (Light)this.MemberwiseClone();
			copy.TexturedDrawList = new ListPublicArray<TextureRenderData>();
			int count = TexturedDrawList.Count;
			for (int i = 0; i < count; i++)
			{
				copy.TexturedDrawList.Add(TexturedDrawList.Items[i]);
			}
			copy.shadowBuffer.shadowPolys = new List<Vector2D>(shadowBuffer.shadowPolys);
			copy.shadowBuffer.zDepths = new List<float>(shadowBuffer.zDepths);
			return copy;
		}
		#endregion
		#endregion

		#region Private
		#region Private/Update Brightnesses
		private void UpdateBrightness(float deltaTime, float intensityModifier)
		{
			// The phase wraps by 2π to keep the float small. With amplitude 0.5, phase π/2
			// subtracts 1, taking a modifier of 1 to 0, and phase 3π/2 subtracts 0. The result is
			// floored at 0.
			if (WavingSpeed != 0)
			{
				waveSineSeed += deltaTime * WavingSpeed;

				if (waveSineSeed > 6.2831855f)
				{
					waveSineSeed -= 6.2831855f;
				}

				intensityModifier -= (float)(Math.Sin(waveSineSeed) + 1) * this.WavingAmplitude;
				intensityModifier = Math.Max(0f, intensityModifier);
			}
			if (this.IsVoiceControlled && gameController != null)
			{
				float volume = gameController.GetVoiceoverVolume();
				// A volume below the threshold counts as silence, so quiet speech leaves the light
				// fully dark instead of faint.
				if (volume < VoiceControlMinThreshold)
				{
					volume = 0;
				}
				intensityModifier *= volume;
			}

			// The clamped colour uses fog and min(intensity, 1) but not the shadow-caster factor.
			// The vector on the next line uses the full intensity and that factor but not fog.
			float clampedIntensity = fogIlluminationIntensity * intensityModifier * Math.Min(intensity, 1f);
			clampedRealColorMultipliedByIntensity = color;
			clampedRealColorMultipliedByIntensity.R *= clampedIntensity;
			clampedRealColorMultipliedByIntensity.G *= clampedIntensity;
			clampedRealColorMultipliedByIntensity.B *= clampedIntensity;

			realColorMultipliedByIntensity = intensityModifier * this.colorMultipliedByIntensity * shadowCasterAffectedBrightnessFinal;
			if (IsBrightnessMaster && brightnessChilds != null)
			{
				if(currentlyInteractingWithLightConsole)
				{
					// HACK
					intensityModifier *= this.Color.A;
				}
				// Children receive the modifier after waving and voice have been applied, but
				// before the shadow-caster factor.
				foreach (IBrightnessChild child in brightnessChilds)
				{
					child.UpdateBrightnessChild(deltaTime, intensityModifier);
				}
			}
		}
		#endregion
		#endregion

		#region Internal
		#region Internal/ToString
		public override string ToString()
		{
			string type = "";
			// A light type not listed here leaves the suffix empty.
			switch (lightType)
			{
				case LightType.Point: type = "POINT"; break;

				case LightType.Spot: type = "SPOT"; break;

				case LightType.Path: type = "PATH"; break;

				case LightType.Directional: type = "DIRECTIONAL"; break;

				case LightType.None: type = "NONE"; break;
			}
			return base.ToString() + type + (hasSpecular ? "" : "  NOSPECULAR");
		}
		#endregion

		#region Internal/Path Handling
		/// <summary>
		/// Sets the size of pathPoints when each Light is created. Because it is a mutable static,
		/// changing it affects only lights created afterwards.
		/// </summary>
		public static int PATH_MAX_POINTS = 10;
		#endregion
		#endregion

		#region Internal
		#region Internal/CopyingAndPooling

		/// <summary>
		/// Copies the fields needed for drawing into a pooled instance and marks that instance as
		/// taken. The angles and spot angles go through their setters, which recompute the cosines,
		/// and spotDirection is then overwritten with this light's vector.
		/// </summary>
		internal void CopyPropertiesToInstanceAndRegisterItFromPool(Light copy)
		{
			copy.CantBeGivenFromPool = true;

			copy.ZAngle = ZAngle;
			copy.XAngle = XAngle;
			copy.YAngle = YAngle;
			copy.position = this.position;
			copy.lightType = this.lightType;
			copy.CastsShadows = this.CastsShadows;

			copy.clampedRealColorMultipliedByIntensity = this.clampedRealColorMultipliedByIntensity;
			copy.color = this.color;
			copy.colorMultipliedByIntensity = this.colorMultipliedByIntensity;
			copy.fogIlluminationIntensity = this.fogIlluminationIntensity;
			copy.realColorMultipliedByIntensity = this.realColorMultipliedByIntensity;
			copy.hasSpecular = this.hasSpecular;
			copy.IlluminatesFog = this.IlluminatesFog;
			copy.IlluminatesNormalMaps = this.IlluminatesNormalMaps;
			copy.intensity = this.intensity;
			copy.radius = this.radius;
			copy.spotDirection = this.spotDirection;
			copy.SpotInnerAngle = this.SpotInnerAngle;
			copy.SpotOuterAngle = this.SpotOuterAngle;
			copy.softenSpotlightEdge = this.softenSpotlightEdge;

			copy.lightType = this.lightType;

			// Unlike the setters, which keep the colour's alpha, this sets the copy's clamped
			// alpha to min(1, intensity).
			copy.clampedRealColorMultipliedByIntensity.A = Math.Min(1f, intensity);

			// HACK
			copy.shadowBuffer.isLightVisible = this.shadowBuffer.isLightVisible;

			if (this.lightType == LightType.Path)
			{
				// Path points are copied only for path lights, always ten entries.
				Array.Copy(this.pathPoints, copy.pathPoints, 10);
				copy.pathLength = this.pathLength;
			}
		}

		internal void ReleasePoolInstance()
		{
			CantBeGivenFromPool = false;
		}
		#endregion
		#endregion

		#region Private
		#region Private/TriggableHelpers
		public void OnTriggerTrue()
		{
			// The fade runs from its current value at fadeSpeed, so a trigger during a fade-out
			// reverses it without a jump.
			fadeState = FadeState.FadingIn;
		}

		public void OnTriggerFalse()
		{
			fadeState = FadeState.FadingOut;
		}

		/// <summary>
		/// The overloads that take a message do nothing; only the overloads without a message
		/// change the fade state.
		/// </summary>
		public void OnTriggerTrue(TriggerMessage msg)
		{

		}

		public void OnTriggerFalse(TriggerMessage msg)
		{

		}
		#endregion
		#endregion

		#region Public
		#region Public/OnProgressChanged
		public void OnProgressChanged(ProgressKeyEvent changeEvent)
		{
			// Ignored once a blend has completed. The recorded start colour is the clamped colour,
			// already scaled by fog, fade and intensity. With fade 1, modifier 0.5 and intensity
			// 2, origIntensity is 1 × 0.5 × 1 = 0.5.
			if(!string.IsNullOrEmpty(this.ProgressKey) && string.Equals(changeEvent.Key, this.ProgressKey) && !isInteractedWithLightConsole)
			{
				origColor = ColorF.FromColor(clampedRealColorMultipliedByIntensity.ToColor());
				origIntensity = this.fadeIntensity * this.intensityModifier * Math.Min(this.intensity, 1f);
				origFogIntensity = this.fogIlluminationIntensity * this.fadeIntensity * this.intensityModifier * Math.Min(this.intensity, 1f);
				currentlyInteractingWithLightConsole = true;
			}
		}
		#endregion
		#endregion
		#region Private/Fields
		private FadeState fadeState = FadeState.None;
		private GameControllerBase gameController = null;
		/// <summary>
		/// Stays within 0 to 1 in the fade branches, and is multiplied by blinkIntensity in the fade-out branch.
		/// </summary>
		private float fadeIntensity = 1f;
		/// <summary>
		/// FadeIn and FadeOut overwrite this value, and trigger fades that follow keep using it.
		/// </summary>
		public float fadeSpeed = 4f;
		private float waveSineSeed = 0f;
		private bool isInteractedWithLightConsole = false;

		/// <summary>
		/// The last actualIntensity from Update. It starts at 0, so a progress event before the
		/// first Update records a dark look.
		/// </summary>
		private float intensityModifier = 0f;
		#endregion

		#region Protected/Fields
		internal LightType lightType = LightType.Point;
		protected ISound[] blinkingSound;
		public bool isVisibleWithoutFog = false;
		protected ColorF color;
		protected float intensity = 1f;
		protected float fogIlluminationIntensity = 1f;
		internal LightShadowGeometryBuffer shadowBuffer;
		internal bool hasSpecular = false;
		public bool affectsGetColorCalculations = true;
		internal int pathLength = 0;
		internal Vector3D[] pathPoints = new Vector3D[Light.PATH_MAX_POINTS];
		internal int shadowBufferIndex = 0;
		internal int shadowBufferVerticeCount = 0;
		#endregion

		#region Private/Fields
		private Vector3D baseSpotDirection = new Vector3D(0, 0, 1);
		/// <summary>
		/// 1 when the light is lit, and between 0 and 0.25 during a blink dip.
		/// </summary>
		private float blinkIntensity = 1f;
		private bool isTurnedOnOnLevelStart = true;
		#endregion

		#region Protected/Fields
		internal float shadowCasterAffectedBrightness = 1f;
		public bool brightnessAffectedByShadowCasters = false;
		private float shadowCasterAffectedBrightnessFinal = 1f;

		private bool isBlinking = false;
		private float proximitySwitchingBrightness = 0f;
		#endregion

		#region Protected/Fields
		protected Vector3D spotDirection = new Vector3D(0, 0, 1);
		private float innerAngle = 0;
		private float outerAngle = 0;

		protected internal float spotInnerAngleCos = 0;
		protected internal float spotOuterAngleCos = 0;
		public bool softenSpotlightEdge = false;

		// The colors of the light, color (take alpha from color and multiply with alpha from intensity), and realcolor (take alpha from color and multiply by real and fade intensity)
		private Vector4D colorMultipliedByIntensity = new Vector4D(0, 0, 0, 1);
		private Vector4D realColorMultipliedByIntensity = new Vector4D(0, 0, 0, 1);
		private ColorF clampedRealColorMultipliedByIntensity = new ColorF(0, 0, 0);
		#endregion

		#region Private/Fields
		private bool isBrightnessChild = false;
		/// <summary>
		/// Stays null until Init finds at least one child in the group.
		/// </summary>
		private List<IBrightnessChild> brightnessChilds = null;
		#endregion
		#region Private/Fields
		private ColorF origColor = ColorF.White;
		private float origIntensity = 1;
		private float origFogIntensity = 1;
		private bool currentlyInteractingWithLightConsole = false;
		private float lightConsoleInteractionInterpolation = 0;
		#endregion

		#region Public/ITransformationAttachable
		public TransformationAttachmentHandler GetAttachmentHandler()
		{
			// Created on first request and reused on every later call.
			if (attachmentHandler == null)
			{
				attachmentHandler = new TransformationAttachmentHandler(this);
			}
			return attachmentHandler;
		}

		private TransformationAttachmentHandler attachmentHandler = null;
		#endregion

		#region Public Constructros
		/// <summary>
		/// Builds a spot light, passing false as manageEntity to the base class.
		/// </summary>
		internal Light() : this(LightType.Spot, false)
		{
			this.shadowBuffer = new LightShadowGeometryBuffer(this);
		}

		/// <summary>
		/// Builds a light of the given type, passing true as manageEntity.
		/// </summary>
		internal Light(LightType lightType) : this(lightType, true)
		{

		}

		private Light(LightType lightType, bool manageEntity) : base(manageEntity)
		{
			// These assignments match the DefaultValue attributes, so a new light and one loaded
			// with defaults start out the same.
			this.lightType = lightType;
			this.IlluminatesFog = true;
			this.IlluminatesNormalMaps = true;
			this.CastsShadows = true;
			this.HasSpecular = true;
			this.BlinkingPropability = 0.01f;
			this.WavingAmplitude = 0.5f;
			this.WavingSpeed = 0;
			this.ColorSecondary = ColorF.White;
			this.IntensitySecondary = 1;
			this.FogIlluminationIntensitySecondary = 1;
			this.BrightnessGroup = "";
			this.shadowBuffer = new LightShadowGeometryBuffer(this);

			if (this.ProgressKey != null && ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(this.ProgressKey))
			{
				this.IsTurnedOnOnLevelStart = false;
			}

			// Only in the editor: multiselect needs the light's centre inside the selection
			// rectangle, and scaling is faster.
			if (Globals.inEditor)
			{
				this.EditorCustomBehaviour = new EditorCustomBehaviour();
				this.EditorCustomBehaviour.MultiselectOnlyWhenCenterInRectangle = true;
				this.EditorCustomBehaviour.ScalingToolScalingSpeedMultiplier = 30;
			}
		}
		#endregion

		#region IProgressChangeListner Methods
		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			// Proximity switching and voice control both check gameController, so they stay
			// inactive until this call.
			this.gameController = gameControllerThatInitializes;
			if (string.IsNullOrEmpty(this.ProgressKey))
			{

			}
			else
			{
				// If the key is already in the profile, the secondary look is applied at once
				// without a blend.
				if (ProfileManager.CurrentProfile.IsProgressKeyAvailable(this.ProgressKey))
				{
					// If a light which is ment to be deactivated after being interacted is set to use it's secondary color which is either 
					// transparent or has 0 intensity, remove it from the collections for for optimization reasons.
					if (this.ColorSecondary.IsPitchBlack || this.IntensitySecondary == 0)
					{
						Remove();
					}

					Color = this.ColorSecondary;
					Intensity = this.IntensitySecondary;
					FogIlluminationIntensity = this.FogIlluminationIntensitySecondary;
				}
			}
			// Every scene entity that implements IBrightnessChild and has the same group name
			// becomes a child, except this light and other masters. The name comparison is ordinal
			// and case-sensitive.
			if (this.IsBrightnessMaster)
			{
				if (!string.IsNullOrEmpty(this.BrightnessGroup))
				{
					foreach (Entity ent in SceneManager.GetEntityList())
					{
						IBrightnessChild ibc = ent as IBrightnessChild;
						if (ibc != null)
						{
							if (!object.ReferenceEquals(ibc, this))
							{
								if (string.Equals(this.BrightnessGroup, ibc.BrightnessGroup))
								{
									Light light = ent as Light;
									if (light != null && light.IsBrightnessMaster)
									{
										Log.Write("A BrightnessMaster light has another BrightnessMaster light as it's child.", DebugLevel.Warning);
									}
									else
									{
										if (brightnessChilds == null)
										{
											this.brightnessChilds = new List<IBrightnessChild>();
										}
										ibc.MakeBrightnessChild();
										this.brightnessChilds.Add(ibc);
									}
								}
							}
						}
					}
					// Only a master with a non-empty group is marked for updating on every frame.
					isUpdatedAlways = true;
				}
			}
		}

		#endregion

		public void FadeOut(float fadeSpeed)
		{
			// The speed is stored and not just used for this fade, so trigger-driven fades that
			// follow run at it too.
			this.fadeSpeed = fadeSpeed;
			OnTriggerFalse();
		}

		public void FadeIn(float fadeSpeed)
		{
			this.fadeSpeed = fadeSpeed;
			OnTriggerTrue();
		}

		public enum ProximitySwitchingRequiredCoordinate
		{
			/// <summary>
			/// None places no requirement on that axis; Greater and Less require the player's
			/// offset from the light to be at least or at most 0.
			/// </summary>
			None,
			Greater,
			Less,
		}
	}

}
