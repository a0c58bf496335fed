/*
 * A level entity that starts the level's ambience and music when the level is post-initialized and
 * again on every progress change, both through Trigger. Trigger resolves the editor-set
 * DynamicValues, which may be plain text or scripts. It reuses or starts the ambient stream and
 * fades its volume and playback speed over 1.5 seconds with an interpolator. The interpolator
 * writes ambienceSoundVolume, and Update pushes that value, together with MusicManager's ambience
 * multiplier, onto whatever stream is current on the ambient channel. The resolved track and mood
 * are then passed to MusicManager.PlayMusic.
 */
namespace TE
{
	using System.Reflection;
	using System.ComponentModel;
	using System.Drawing.Design;
	
	[Obfuscation (Feature = "properties renaming")]
	[Editable("MusicPlayerDynamic", EditorImageName="audio_editoricon", Group="Audio:AudioPlayers"), EditorIcon("audio_editoricon")]
	public class MusicPlayerDynamic: Entity, IPostInitializable, IProgressChangeListener
	{
		/// <summary>
		/// This is the ambient stream Trigger last found or started. The interpolator callbacks set
		/// its playback speed directly.
		/// </summary>
		private ISoundPlayer ambienceSoundPlayer;
		
		/// <summary>
		/// Update copies this volume onto the current ambient stream. Trigger replaces a negative
		/// configured value with the sound's default volume.
		/// </summary>
		private float ambienceSoundVolume;
		
		private bool interpolatingAmbienceVolume;
		
		/// <summary>
		/// In the editor, -1 for ambience volume and speed means: use the sound's default volume
		/// and keep the stream's current speed (see Trigger).
		/// </summary>
		public MusicPlayerDynamic ()
		{
			TrackConfigs = new TrueEngineSerializableEditableCollection();
			if (Globals.inEditor) {
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
				Mood = (DynamicValue)"default";
				AmbienceVolume = (DynamicValue)"-1";
				AmbiencePlaybackSpeed = (DynamicValue)"-1";
			}
			isUpdatedAlways = true;
		}

		[Editable("Track")]
		[Category("Audio")]
		[Editor(typeof(EscapedStringEditor), typeof(UITypeEditor))]
		[PropertyOrder(0)]
		[Description("The track to play on level start and progress changes. Use ? in front of the value to make it a script (i.e. '?return \"cave.default\"'")]
		public DynamicValue Track {get;set;}
		
		[Editable("Mood")]
		[Category("Audio")]
		[Editor(typeof(EscapedStringEditor), typeof(UITypeEditor))]
		[PropertyOrder(1)]
		[Description("The track mood to play on level start and progress changes. Use ? in front of the value to make it a script (i.e. '/?return \"excited\"'")]
		public DynamicValue Mood {get;set;}
		
		[Editable("Ambience")]
		[Category("Audio")]
		[Editor(typeof(EscapedStringEditor), typeof(UITypeEditor))]
		[PropertyOrder(2)]
		[Description("The ambience track to play on level start and progress changes. Use ? in front of the value to make it a script (i.e. '?return \"ambience_cave\"'")]
		public DynamicValue Ambience {get;set;}

		[Editable("AmbienceVolume")]
		[Category("AmbienceVolume")]
		[Editor(typeof(EscapedStringEditor), typeof(UITypeEditor))]
		[PropertyOrder(3)]
		[Description("The volume of the ambience track. Use ? in front of the value to make it a script (i.e. '?return 0.9'")]
		public DynamicValue AmbienceVolume {get;set;}
		
		[Editable("AmbiencePlaybackSpeed")]
		[Category("AmbienceVolume")]
		[Editor(typeof(EscapedStringEditor), typeof(UITypeEditor))]
		[PropertyOrder(5)]
		[Description("The speed of the ambience track. Use ? in front of the value to make it a script (i.e. '?return 0.5'")]
		public DynamicValue AmbiencePlaybackSpeed {get;set;}

		[Editable("TrackConfigs")]
		[Editor(typeof(TrueEngineSerializableEditableCollectionEditor<MusicManagerMusicTrackConfig>), typeof(UITypeEditor))]
		public TrueEngineSerializableEditableCollection TrackConfigs {get;set;}
		
		/// <summary>
		/// The volume goes to the stream currently on the ambient channel rather than to
		/// ambienceSoundPlayer. A stream started elsewhere on that channel therefore also gets this
		/// volume and multiplier.
		/// </summary>
		public override void Update (float deltaTime, float realDeltaTime)
		{
			ISoundPlayer ambienceSoundPlayer1 = SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Ambient);
			if (ambienceSoundPlayer1 != null) {
				ambienceSoundPlayer1.Volume = ambienceSoundVolume;
				ambienceSoundPlayer1.VolumeMultiplier = MusicManager.AmbienceVolumeMultiplier;
			}
		}
		
		private void Trigger ()
		{
			// A null or empty ambience leaves the ambient channel untouched, and the music below
			// is still started.
			string foundAmbience = (string)Ambience;
			if (!string.IsNullOrEmpty(foundAmbience)) {
				ISound sound = SoundManager.Get(foundAmbience);
				if (sound != null) {
					// When the same sound already plays, PlayStream isn't called and this stays
					// true. The fade below then runs again, starting from the stream's current
					// volume.
					bool streamRestarted = true;
					this.ambienceSoundPlayer = SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Ambient);
					float ambiencePlaybackSpeed = AmbiencePlaybackSpeed.GetValue<float>();
					// A new stream starts only when nothing plays on the ambient channel or a
					// different sound does.
					if (this.ambienceSoundPlayer == null || this.ambienceSoundPlayer.Sound != sound)
					{
						this.ambienceSoundPlayer = SoundManager.PlayStream(sound, SoundStreamChannel.Ambient, -1f, 1.5f, false, out streamRestarted);
						// The speed is applied only when positive, so both 0 and the -1 default
						// keep the stream's own speed.
						if (ambiencePlaybackSpeed > 0f && this.ambienceSoundPlayer != null)
							this.ambienceSoundPlayer.PlaybackSpeed = ambiencePlaybackSpeed;
					}
					if (this.ambienceSoundPlayer != null) {
						this.ambienceSoundVolume = AmbienceVolume.GetValue<float>();

						if (streamRestarted) {
							float startVol = this.ambienceSoundPlayer.Volume;
							// A negative configured volume falls back to the sound's default
							// volume. For example, AmbienceVolume -1 with a default of 0.7 fades
							// from the stream's current volume to 0.7 over 1.5 s.
							float targetVol = this.ambienceSoundVolume >= 0 ? this.ambienceSoundVolume : sound.DefaultSoundPlayConfig.Volume;
							
							float startSpd = this.ambienceSoundPlayer.PlaybackSpeed;
							// With a negative speed the target equals the start, so only the
							// volume changes during the fade.
							float targetSpd = ambiencePlaybackSpeed >= 0 ? ambiencePlaybackSpeed : startSpd;
							
							InterpolateAudioProperties(startVol, targetVol, startSpd, targetSpd, 1.5f);
						}
						else {
							// Without a restart the values are set at once, and only when
							// positive, so a configured 0 changes nothing here.
							if (ambiencePlaybackSpeed > 0)
								this.ambienceSoundPlayer.PlaybackSpeed = ambiencePlaybackSpeed;
							if (this.ambienceSoundVolume > 0)
								this.ambienceSoundPlayer.Volume = this.ambienceSoundVolume;
						}
						// The negative fallback is resolved here too, so Update doesn't push -1
						// onto the stream.
						this.ambienceSoundVolume =
							this.ambienceSoundVolume >= 0 ? this.ambienceSoundVolume : sound.DefaultSoundPlayConfig.Volume;
					}
				}
			}
			
			string track = (string)Track;
			string mood = (string)Mood;
			// Music is requested on every trigger, whatever happened with the ambience.
			MusicManager.PlayMusic(track, mood, null, true);
		}
		
		/// <summary>
		/// An interpolator runs from 0 to 1 over interpolationTime seconds. Each step writes the
		/// blended volume into ambienceSoundVolume, which Update applies, and sets the blended
		/// speed directly on ambienceSoundPlayer. The finish callback snaps both to their targets.
		/// </summary>
		private void InterpolateAudioProperties (float startVol, float targetVol, float startSpd, float targetSpd, float interpolationTime)
		{
			SceneManager.CurrentScene.InterpolatorManager.Create(
				0,
				1,
				interpolationTime,
				false,
				delegate(Interpolator i) {
					interpolatingAmbienceVolume = true;
					float v = i.Value;
					ambienceSoundVolume = Matf.LinearInterpolate(startVol, targetVol, v);
					ambienceSoundPlayer.PlaybackSpeed = Matf.LinearInterpolate(startSpd, targetSpd, v);
				},
				delegate(Interpolator i) {
					ambienceSoundVolume = targetVol;
					ambienceSoundPlayer.PlaybackSpeed = targetSpd;
					interpolatingAmbienceVolume = false;
				});
		}

		#region IPostInitializable implementation

		/// <summary>
		/// At level start the DynamicValues are resolved for the first time.
		/// </summary>
		public void PostInit (GameControllerBase gameController)
		{
			Trigger();
		}

		#endregion

		#region IProgressChangeListener implementation
		
		/// <summary>
		/// The DynamicValues are resolved again, so scripted values can choose other tracks as
		/// progress changes.
		/// </summary>
		public void OnProgressChanged (ProgressKeyEvent changeEvent)
		{
			Trigger();
		}
		
		#endregion
	}
}
