/*
 * Wraps one FMOD Ex channel that plays an FMod_Sound and applies engine-side volume, fading, 3D
 * position and speed to it. The constructor loads and caches the sound and starts the channel
 * paused. It then copies the play config into properties whose setters write to the channel, runs
 * one Update, and unpauses. Update, run every frame, sets channel volume as base × multiplier ×
 * fade curve × distance attenuation, follows game speed for Effect sounds, and sets custom loop
 * points once. ThreadSafeRemove only raises a flag; the next Update fires OnFinishedPlaying and
 * calls Remove, which stops the channel and releases the sound's play count and cache.
 */
namespace TE.Fmod
{
	using System.Collections.Generic;
	using AdvanceMath;
	
	public class FMod_SoundPlayer : ISoundPlayer
	{
		private FMod_SoundCore core;
		
		public FMOD.Channel channel;
		
		public FMod_Sound sound;
		
		private bool isStreamed;
		
		/// <summary>
		/// If value > -1 then channel is reserved for this streamChannelId
		/// </summary>
		public int streamChannelId;
		
		private bool isPlaying;
		
		private float playbackPosition;
		
		private float playbackPositionInSeconds;
		
		private float soundLenghtIsSeconds;
		
		private bool isLooping;
		
		private bool isAffectedByTimeSpeed;
		
		private byte priority;
		
		public SoundPlayerGroup group;
		
		/// <summary>
		/// The native channel frequency is captured at creation. PlaybackSpeed and the game-speed
		/// scaling multiply this value, so speeds are always relative to it.
		/// </summary>
		private float origFrequency;
		
		private bool is3D;
		
		private Vector3D position;
		
		private Vector3D velocity;
		
		/// <summary>
		/// These are reused by each Update to hand position and velocity to FMOD.
		/// </summary>
		private FMOD.VECTOR fmodPosition;
		private FMOD.VECTOR fmodVelocity;
		
		private float volume;
		
		private float minVolume;
		
		private float maxVolume;
		
		private float minDistance;
		
		private float maxDistance;
		
		/// <summary>
		/// This distance factor is eased every frame toward AudioSettings.GetAttenuatedVolume
		/// instead of being set outright.
		/// </summary>
		private float attenuatedVolume;
		
		private bool isAffectedByEnvironment;
		
		/// <summary>
		/// fadeTime is the full fade duration. fadeTimeLeft is scaled by the current fade level, so
		/// a fade that starts part-way keeps the same rate.
		/// </summary>
		private float fadeTime;
		private float fadeTimeLeft;
		
		private float playbackSpeed = 1.0f;
		private SoundPlayConfig playConfig;
		
		private FadeState fadeState = FadeState.None;
		/// <summary>
		/// The fade level runs from 0 to 1 before the smoothing curve is applied; 1 means not
		/// faded.
		/// </summary>
		private float fadedVol = 1.0f;
		
		/// <summary>
		/// Once true, Update stops setting loop points, so they are set only once per player.
		/// </summary>
		private bool loopRangeIsSet;

		/// <summary>
		/// This only sets a flag, so it can run outside the update loop. The finished event and
		/// Remove then happen in the next Update.
		/// </summary>
		public void ThreadSafeRemove ()
		{
			this.removedFromCallback = true;
		}
		
		public FMod_SoundPlayer (FMod_Sound sound, AdvanceMath.Vector3D position, float volume, FMod_SoundCore core) : this (sound, position, volume, false, core)
		{
		}
		
		/// <summary>
		/// The sound's default config is copied with the given volume. The main constructor
		/// replaces a negative volume with the default volume.
		/// </summary>
		public FMod_SoundPlayer( FMod_Sound sound, Vector3D position, float volume, bool startFaded, FMod_SoundCore core)
				: this (sound, sound.DefaultSoundPlayConfig.GetCopy(volume), new SoundPlayTransformation(position, startFaded), core)
		{
		}
		
		public FMod_SoundPlayer (
			FMod_Sound sound, 
			SoundPlayConfig playConfig,
			SoundPlayTransformation playTransformation,
			FMod_SoundCore core)
		{
			// The play count is raised here, and Remove lowers it again.
			sound.LoadActually();
			sound.IncreasePlayCount();
			
			this.core = core;
			this.sound = sound;
			
			this.playConfig = playConfig;
			
			sound.Cache();

			// The true argument starts the channel paused. Group, mode, volume and 3D settings can
			// then be applied before anything is heard.
			FMod_SoundCore.CheckForFModErrors (core.system.playSound(FMOD.CHANNELINDEX.FREE, sound.FmodSound, true, ref channel), null);

			// This must be read before any PlaybackSpeed change, because speeds scale this value.
			channel.getFrequency(ref origFrequency);
			this.isStreamed = sound.LoadConfig.IsStreamed;
			// These setters call into the channel, so they need the channel created above.
			this.Group = playConfig.SoundPlayerGroup;
			this.Is3D = sound.LoadConfig.Is3D;
			if (playConfig.Volume < 0)
				this.Volume = sound.DefaultSoundPlayConfig.Volume;
			else
				this.Volume = playConfig.Volume;
			this.VolumeMultiplier = 1.0f;
			this.IsLooping = playConfig.IsLooping;
			this.minVolume = playConfig.MinVolume;
			this.maxVolume = playConfig.MaxVolume;
			// Each distance setter recomputes OnePerDistanceDiff, so the value is final only after
			// MaxDistance is set.
			this.MinDistance = playConfig.MinDistance;
			this.MaxDistance = playConfig.MaxDistance;
			this.soundLenghtIsSeconds = sound.LengthInSeconds;
			this.Position = playTransformation.Position;
			this.isPlaying = true;
			// Attenuation starts at its target value, so the first Update doesn't ease in from
			// zero.
			this.attenuatedVolume = AudioSettings.GetAttenuatedVolume(this);
			
			// first update is done just to get the volume attenuated to the channel
			this.Update(0, 0);
			
			
			// Zeroing the fade level after the first Update means a later FadeIn ramps from
			// silence over its full time.
			if (playTransformation.StartFaded)
			{
				this.fadedVol = 0.0f;
				channel.setVolume(0.0f);
			}

			// Streams loop over their whole length by default. A custom range is applied later, in
			// Update.
			if (this.isStreamed) 
			{
				uint len = 0;
				sound.FmodSound.getLength(ref len, FMOD.TIMEUNIT.PCM);
				sound.FmodSound.setLoopPoints(0, FMOD.TIMEUNIT.PCM, len, FMOD.TIMEUNIT.PCM);
			}
			
			// The channel is unpaused only after every setting above, including the zero volume
			// for a faded start.
			channel.setPaused(false);
			
			// Is a streamed sound
			if (sound.LoadConfig.IsStreamed)
				sound.IsStreamReserved = true;
			
			// The callback is set last, and Remove detaches it before stopping the channel.
			channel.setCallback(core.endCallback);
			
			if (PrivateConfig.DebugAudioModeEnabled)
				Log.Write("new SoundPlayer - '" + sound.AudioAssetName + "' - '" + sound.fullFilename + "'", DebugLevel.Audio);
		}
		
		#region ISoundPlayer implementation
		
		public ISound Sound {
			get {
				return sound;
			}
		}

		public bool IsStreamed {
			get {
				return isStreamed;
			}
		}

		public bool IsPlaying {
			get {
				return isPlaying;
			}
			set {
				isPlaying = value;
			}
		}

		/// <summary>
		/// Position is read and written in milliseconds: 2500 ms reads as 2.5 s, and setting 1.25 s
		/// seeks to 1250 ms.
		/// </summary>
		public float PlaybackPositionInSeconds {
			get {
				uint position = 0;
				channel.getPosition(ref position, FMOD.TIMEUNIT.MS);
				return (float)position/1000f;
			}
			set {
				channel.setPosition((uint)(value*1000), FMOD.TIMEUNIT.MS);
			}
		}

		public bool IsLooping {
			get {
				return isLooping;
			}
			set {
				isLooping = value;
				// For some reason we need to call these setters
				if (isLooping) {
					// A loop count of -1 loops without end, and 0 plays once.
					channel.setMode(FMOD.MODE.LOOP_NORMAL);
					channel.setLoopCount(-1);
				}
				else {
					channel.setMode(FMOD.MODE.LOOP_OFF);
					channel.setLoopCount(0);
				}
			}
		}

		public byte Priority {
			get {
				return priority;
			}
			set {
				priority = value;
				channel.setPriority(value);
			}
		}

		public SoundPlayerGroup Group {
			get {
				return group;
			}
			set {
				group = value;
				core.SetChannelGroup(channel, value);
			}
		}

		/// <summary>
		/// Non-Effect groups get the new frequency at once. For example, 44100 Hz at speed 0.5
		/// becomes 22050 Hz. Effect sounds only store the speed here, and Update applies it
		/// together with game speed.
		/// </summary>
		public float PlaybackSpeed {
			get {
				return playbackSpeed;
			}
			set {
				playbackSpeed = value;
				if (group != SoundPlayerGroup.Effect)
				{
					channel.setFrequency(origFrequency*value);
				}
			}
		}

		public bool Is3D {
			get {
				return is3D;
			}
			set {
				// Switching to 2D also sets the custom-rolloff flag. UpdateFMODPosition sends
				// positions only while is3D is true.
				if (value)
					channel.setMode(FMOD.MODE._3D);
				else
					channel.setMode(
						FMOD.MODE._2D |
						FMOD.MODE._3D_CUSTOMROLLOFF);

				is3D = value;
			}
		}

		public Vector3D Position {
			get {
				return position;
			}
			set {
				position = value;
			}
		}

		public Vector3D Velocity {
			get {
				return velocity;
			}
			set {
				velocity = value;
			}
		}

		public bool IsAffectedByEnvironment {
			get {
				return isAffectedByEnvironment;
			}
			set {
				isAffectedByEnvironment = value;
			}
		}

		public float VolumeMultiplier { get; set; }
		
		public float Volume {
			get {
				return volume;
			}
			set {
				volume = value;
			}
		}

		public float MinVolume {
			get {
				return minVolume;
			}
			set {
				minVolume = value;
			}
		}

		public float MaxVolume {
			get {
				return maxVolume;
			}
			set {
				maxVolume = value;
			}
		}

		public float MinDistance {
			get {
				return minDistance;
			}
			set {
				minDistance = value;
				// This holds 1/(max − min); min 10 and max 1000 give 1/990. Equal bounds give
				// float infinity instead of throwing.
				OnePerDistanceDiff = 1/(maxDistance - minDistance);
			}
		}

		public float MaxDistance {
			get {
				return maxDistance;
			}
			set {
				maxDistance = value;
				OnePerDistanceDiff = 1/(maxDistance - minDistance);
			}
		}
		
		public float OnePerDistanceDiff { get; set; }
		
		#region Fade
		public float Fade {
			get {
				return fadedVol;
			}
			set {
				fadedVol = value;
			}
		}

		public FadeState FadeState {
			get {
				return fadeState;
			}
		}

		/// <summary>
		/// Remaining time scales with the distance from full level. Fading in from 0.25 over 2 s
		/// leaves 1.5 s, and Update starts at 1 − 1.5/2 = 0.25.
		/// </summary>
		public void FadeIn (float fadeTimeInSeconds)
		{
			fadeState = FadeState.FadingIn;
			this.fadeTime = fadeTimeInSeconds;
			fadeTimeLeft = fadeTimeInSeconds*(1f-fadedVol);
		}

		/// <summary>
		/// Remaining time scales with the current level: at 0.5 with 2 s, 1 s remains. When the
		/// remaining time runs out, Update removes the player.
		/// </summary>
		public void FadeOutAndRemove (float fadeTimeInSeconds)
		{
			fadeState = FadeState.FadingOut;
			if (fadedVol == 1) {
				this.fadeTime = fadeTimeInSeconds;
				this.fadeTimeLeft = fadeTimeInSeconds;
			}
			else {
				this.fadeTime = fadeTimeInSeconds;
				this.fadeTimeLeft = fadeTimeInSeconds*fadedVol;
			}
		}
		#endregion
		
		public bool NotFadedByOtherStreamPlayers { get; set; }

		public bool PositionOnListener { get; set; }
		
		private bool removedFromCallback;
		
		public bool IsRemoved { get; private set; }
		
		#endregion
		
		/// <summary>
		/// Averages the FFT spectra of both channels over sampleSize bins, so both arrays need at
		/// least that many entries. With left 0.2 and 0.4 and right 0.0 and 0.2, the result is (0.1
		/// + 0.3) / 2 = 0.2. A sampleSize of 0 gives NaN.
		/// </summary>
		public float GetCurrentVolume (float[] spectrumDataLeft, float[] spectrumDataRight, int sampleSize)
		{
			channel.getSpectrum(spectrumDataLeft, sampleSize, 0, FMOD.DSP_FFT_WINDOW.RECT);
			channel.getSpectrum(spectrumDataRight, sampleSize, 1, FMOD.DSP_FFT_WINDOW.RECT);
			
			float accumulatedVol = 0;
			for (int i = 0; i < sampleSize; i++)
			{
				accumulatedVol += (spectrumDataRight[i] + spectrumDataLeft[i])*0.5f;
			}
			accumulatedVol /= sampleSize;
			return accumulatedVol;
		}

		/// <summary>
		/// Acts only once, and only when a channel exists. The end callback is detached before stop, and finished
		/// handlers are dropped without being called, so they run only through the OnFinished path
		/// in Update.
		/// </summary>
		public void Remove ()
		{
			if (channel != null && !IsRemoved)
			{
				channel.setCallback(null);
				
				channel.stop();
	
				core.RemoveSoundPlayer(this);
				
				sound.IsStreamReserved = false;
	
				this.onFinishedPlayingDelegate = null;
	
				sound.DecreasePlayCount();
				
				// A streamed sound is uncached only when no player is still using it.
				if (isStreamed && sound.GetPlayCount() == 0) {
					sound.UnCache();
				}
				
				this.isPlaying = false;
				
				IsRemoved = true;
			}
		}
		
		private SoundPlayerFinishedPlayingDelegate onFinishedPlayingDelegate;
		public void ClearOnFinishedEvent ()
		{
			onFinishedPlayingDelegate = null;
		}
		public event SoundPlayerFinishedPlayingDelegate OnFinishedPlaying {
			// Adding and removing handlers is lock-free: CompareExchange retries until no other
			// thread replaced the delegate between the read and the write.
			add {
				SoundPlayerFinishedPlayingDelegate temp;
				SoundPlayerFinishedPlayingDelegate comparand;

				temp = onFinishedPlayingDelegate;
				do {
					comparand = temp;
					SoundPlayerFinishedPlayingDelegate value2 = comparand + value;
					temp = System.Threading.Interlocked.CompareExchange (ref onFinishedPlayingDelegate, value2, comparand);
				} while ((object)temp != (object)comparand);
			}
			remove {
				SoundPlayerFinishedPlayingDelegate original;
				SoundPlayerFinishedPlayingDelegate comparand;

				original = onFinishedPlayingDelegate;
				do {
					comparand = original;
					SoundPlayerFinishedPlayingDelegate value2 = comparand - value;
					original = System.Threading.Interlocked.CompareExchange (ref onFinishedPlayingDelegate, value2, comparand);
				} while ((object)original != (object)comparand);
			}
		}
		
		internal void Update (float deltaTime, float realDeltaTime)
		{
			if (removedFromCallback)
			{
				// Handlers are fired before Remove, because Remove clears them.
				this.OnFinished();
				this.Remove();
			}
			
			if (isPlaying)
			{
				sound.Cache();
				// Volume is built by multiplication. Volume 0.8, multiplier 0.5, a fade weight of
				// 1 and attenuation 0.5 give 0.2.
				float tempVolume = volume*VolumeMultiplier;
				
				if (fadeState == FadeState.FadingIn)
				{
					if (this.fadeTimeLeft > 0)
					{
						// Fades use realDeltaTime, so their duration doesn't change with game
						// speed.
						fadedVol = 1f-(this.fadeTimeLeft/this.fadeTime);
						this.fadeTimeLeft -= realDeltaTime;
					}
					else
					{
						fadedVol = 1f;
						fadeState = FadeState.None;
					}
					tempVolume *= InterpolateFade(fadedVol);
				}
				else if (fadeState == FadeState.FadingOut)
				{
					if (this.fadeTimeLeft > 0)
					{
						fadedVol = this.fadeTimeLeft/this.fadeTime;
						this.fadeTimeLeft -= realDeltaTime;
					}
					else
					{
						fadedVol = 0f;
						tempVolume = 0;
						fadeState = FadeState.None;
						// A fade-out that has run out always ends with Remove.
						this.Remove();
					}
					tempVolume *= InterpolateFade(fadedVol);
				}
				
				if (this.PositionOnListener)
				{
					position = core.ListenerPosition;
				}
				
				if (is3D)
				{
					// Eased toward the current distance value, so moving sources change level
					// gradually.
					attenuatedVolume = Matf.InterpolateTowardsValue(attenuatedVolume, AudioSettings.GetAttenuatedVolume(this), realDeltaTime, 20);
					tempVolume *= attenuatedVolume;
				}
				
				channel.setVolume(tempVolume);
				
				this.UpdateFMODPosition();
				
				// For Effect sounds, PlaybackSpeedChangeMultiplier is the blend factor between 1
				// and GameSpeed. Their frequency is updated only while they are audible.
				if (group == SoundPlayerGroup.Effect)
				{
					if (tempVolume > 0)
					{
						float timeSpeed = Matf.LinearInterpolate(1f, GameStateController.GameSpeed, this.playConfig.PlaybackSpeedChangeMultiplier);
						channel.setFrequency(origFrequency*playbackSpeed*timeSpeed);
					}
				}

				// Applies only to streams with a bound above 0, and only once. The points are
				// written after playback passes the start sample, so the first pass plays from the
				// beginning. Start 44100 and end -1 on a 441000-sample stream loop samples
				// 44100–441000.
				if ((playConfig.CustomLoopRangeStartSamplesPCM > 0 || playConfig.CustomLoopRangeEndSamplesPCM > 0)
					&& !loopRangeIsSet
					&& isStreamed)
				{
					uint pos = 0;
					channel.getPosition(ref pos, FMOD.TIMEUNIT.PCM);
					if (pos > playConfig.CustomLoopRangeStartSamplesPCM)
					{
						uint len = 0;
						sound.FmodSound.getLength(ref len, FMOD.TIMEUNIT.PCM);
						uint startSample = (uint)(playConfig.CustomLoopRangeStartSamplesPCM > 0 ? playConfig.CustomLoopRangeStartSamplesPCM : 0);
						uint endSample = (uint)(playConfig.CustomLoopRangeEndSamplesPCM > 0 ? playConfig.CustomLoopRangeEndSamplesPCM : len);
						channel.setLoopPoints(startSample, FMOD.TIMEUNIT.PCM, endSample, FMOD.TIMEUNIT.PCM);
						sound.FmodSound.setLoopPoints(startSample, FMOD.TIMEUNIT.PCM, endSample, FMOD.TIMEUNIT.PCM);
						loopRangeIsSet = true;
					}
				}
			}
			else
			{
				// A player that isn't playing keeps its channel silent.
				channel.setVolume(0f);
			}
		}

		internal void OnFinished ()
		{
			// Handlers run at most once, because the delegate is cleared after it is invoked.
			if (this.onFinishedPlayingDelegate != null) {
				this.onFinishedPlayingDelegate();
				this.onFinishedPlayingDelegate = null;
			}
		}
		
		private void UpdateFMODPosition ()
		{
			if (is3D)
			{
				// Y is negated for both position and velocity before they are handed to FMOD.
				fmodPosition.x = position.X;
				fmodPosition.y = -position.Y;
				fmodPosition.z = position.Z;
	
				fmodVelocity.x = velocity.X;
				fmodVelocity.y = -velocity.Y;
				fmodVelocity.z = velocity.Z;
				channel.set3DAttributes(ref fmodPosition, ref fmodVelocity);
			}
		}
		
		private float InterpolateFade (float value)
		{
			// The linear fade level is shaped by this curve before it scales the volume.
			return Matf.SuperCosineSmooth(value);
		}
	}
}
