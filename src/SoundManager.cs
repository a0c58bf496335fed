/*
 * Manages the engine's audio assets and playback through one static FMOD-backed sound core. Init
 * creates the core, starts a file watcher on the audio folder and loads the mastering settings.
 * After that, LoadAssets is called once per frame and loads one discovered file per call while
 * reporting progress. Sounds are cached by file name without extension, and reverb presets by
 * their lower-cased name. HandleFile is the one entry point for both the initial load and
 * watcher-reported changes, and it dispatches on the file extension. The play helpers check the
 * current scene's AudioEnabled flag first. The group-volume helpers fade, pause and restore the
 * core's player groups through interpolators or per-frame interpolation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AdvanceMath;

namespace TE
{
	public static class SoundManager
	{
		/// <summary>
		/// True after this class has been initialized
		/// </summary>
		static bool isInitialized = false;

		/// <summary>
		/// Asset key to loaded ISound asset
		/// </summary>
		static Dictionary<string, ISound> soundCollection = new Dictionary<string, ISound>();
		/// <summary>
		/// Keys are lower-cased on insert, and GetReverb lower-cases its lookups. soundCollection
		/// keys are used exactly as given.
		/// </summary>
		static Dictionary<string, EnvironmentPreset> reverbCollection = new Dictionary<string, EnvironmentPreset>();
		/// <summary>
		/// Filled once, on the first LoadAssets call; loadedFileIndex walks through it one entry
		/// per call.
		/// </summary>
		static List<string> filesToLoad = new List<string>();
		static bool isFileListInitialized;
		static int numberOfFilesToLoad;
		static int loadedFileIndex;
		/// <summary>
		/// HandleFile compares incoming paths to this string with String.Equals, so the watcher has
		/// to report the path in the same form to trigger a settings reload.
		/// </summary>
		static string audioMasteringSettingsFilename = FileHandling.PathAudio + FileHandling.FileNameAudioMasteringSettings;
		private static ISoundCore core;
		static FileSystemChangeWatcher watcher;

		/// <summary>
		/// Interface to low level audio manipulation within current enviroment.
		/// </summary>
		public static ISoundCore Core
		{
			get { return core; } 
		}

		public static event Action OnEnviromentPresetChanged;

		/// <summary>
		/// Always call Init right after creating instance.
		/// </summary>
		internal static void Init()
		{
			// The core is created before the watcher, because HandleFile, the watcher's callback,
			// uses core.
			core = new TE.Fmod.FMod_SoundCore();
			watcher = new FileSystemChangeWatcher(FileHandling.PathAudio, HandleFile);
			isInitialized = true;

			Log.Write("Loading sound mastering settings.");
			// If deserialization returns null, defaults are written back to the same file, so
			// later runs and reloads find a valid settings file.
			var soundMasteringSettings = JsonSerializing.DeserializeFromJson<SoundMasteringSettings>(audioMasteringSettingsFilename);
			if (soundMasteringSettings == null)
			{
				Log.Write("Error deserializing audio mastering settings from " + audioMasteringSettingsFilename, DebugLevel.Warning);
				soundMasteringSettings = new SoundMasteringSettings();
				JsonSerializing.SerializeToJson(soundMasteringSettings, audioMasteringSettingsFilename);
			}
			Log.Write("Loading sound mastering settings - Success.");
			core.SoundMasteringSettings = soundMasteringSettings;
		}

		/// <summary>
		/// Call this once per frame while the engine loads to continue the update process.
		/// </summary>
		/// <returns>Progress 0f..1f, where 1f equals to 100% load complete.</returns>
		internal static float LoadAssets()
		{
			// The directory scan happens lazily on the first call, not in Init.
			if (!isFileListInitialized)
			{
				PopulateListOfFilesToLoad(filesToLoad, FileHandling.PathAudio);
				isFileListInitialized = true;
			}
			// Loads one file per call. Example: with 4 files the calls return 0.25, 0.5, 0.75 and
			// 1. Every later call takes the else branch, prints memory info and returns 1f. With
			// no files, the first call already returns 1f, which also avoids dividing by zero.
			if (loadedFileIndex < filesToLoad.Count)
			{
				HandleFile(filesToLoad[loadedFileIndex]);
				loadedFileIndex++;
			}
			else
			{
				core.DebugPrintMemoryInfo();
				return 1f;
			}
			return loadedFileIndex / (float)filesToLoad.Count;
		}

		internal static void LookForFileChangesAndUpdateIfNeeded()
		{
			// The watcher is null until Init runs, so before Init this call does nothing.
			if (watcher != null)
			{
				watcher.NotifyChanges();
			}
		}

		/// <summary>
		/// Retrieves a cached sound asset.
		/// </summary>
		/// <param name="key">Asset key</param>
		public static ISound Get(string key)
		{
			return Get(key, false);
		}

		public static EnvironmentPreset GetReverb(string key)
		{
			return GetReverb(key, false);
		}
					
		public static EnvironmentPreset GetReverb(string key, bool suspendUnfoundAssetWarnings)
		{
			// A null or empty key returns null without logging a warning.
			if (String.IsNullOrEmpty(key))
			{
				return null;
			}
			EnvironmentPreset envPreset;
			// The lookup is lower-cased to match the keys stored in HandleFile.
			bool success = reverbCollection.TryGetValue(key.ToLowerInvariant(), out envPreset);
			if (success)
			{
				return envPreset;
			}
			else
			{
				if (!suspendUnfoundAssetWarnings)
				{
					Log.Write("Trying to get unavailable environment asset " + key + " in SoundManager.", DebugLevel.Warning);
				}
				return null;
			}
		}

		/// <summary>
		/// Retrieves a cached sound asset.
		/// </summary>
		/// <param name="key">Asset key</param>
		public static ISound Get(string key, bool suspendUnfoundAssetWarnings)
		{
			ISound sound;
			// Unlike GetReverb, the key is neither checked for empty nor lower-cased, so it must
			// match the stored file name exactly.
			bool success = soundCollection.TryGetValue(key, out sound);
			if (success)
			{
				return sound;
			}
			else
			{
				if (!suspendUnfoundAssetWarnings)
				{
					Log.Write("Trying to get unavailable asset " + key + " in SoundManager.", DebugLevel.Warning);
				}
				return null;
			}
		}

		public static ISoundPlayer PlayStream(ISound sound, SoundStreamChannel channel, float volume, float fadeTimeInSeconds, bool forceFadeAllStreams, out bool wasAlreadyPlaying)
		{
			wasAlreadyPlaying = false;
			// When audio is disabled, the method returns null and wasAlreadyPlaying stays false.
			if (!SceneManager.CurrentScene.AudioEnabled)
			{
				return null;
			}
			ISoundPlayer player = core.PlayStreamFadingOutPrevious(sound, channel, volume, fadeTimeInSeconds, forceFadeAllStreams, out wasAlreadyPlaying);
			return player;
		}

		/// <summary>
		/// When playing a sound you can let the engine decide the one of many sounds.
		/// (Like attack sounds are played many times)
		/// </summary>
		public static ISoundPlayer PlaySound(ISound sound)
		{
			// Defaults to the zero position with no speed or volume variation.
			return PlaySound(sound, new Vector3D(), 0, 0);
		}

		/// <summary>
		/// When playing a sound you can let the engine decide the one of many sounds.
		/// (Like attack sounds are played many times)
		/// </summary>
		public static ISoundPlayer PlaySound(ISound sound, Vector3D position)
		{
			return PlaySound(sound, position, 0, 0);
		}

		public static ISoundPlayer PlaySound(ISound sound, Vector3D position, float speedVariation, float volumeVariation)
		{
			return PlaySound(sound, position, speedVariation, volumeVariation, false);
		}

		public static ISoundPlayer PlaySound(ISound sound, Vector3D position, float speedVariation, float volumeVariation, bool startFaded)
		{
			if (!SceneManager.CurrentScene.AudioEnabled)
			{
				return null;
			}
			// Streamed sounds are refused here; they go through PlayStream.
			if (!sound.LoadConfig.IsStreamed)
			{
				ISoundPlayer player = core.Play(sound, position, -1, true);
				// Adds random offsets. Example: volume 0.8 and volumeVariation 0.5 give a factor
				// in [-0.5, 0.5], so the volume lands between 0.4 and 1.2 before the clamp.
				player.PlaybackSpeed += Matf.Random.Float(-speedVariation, speedVariation);
				player.Volume        += player.Volume * Matf.Random.Float(-volumeVariation, volumeVariation);
				// Clamping keeps the randomised volume within 0 to 1; in the example above, 1.2
				// becomes 1.0.
				player.Volume         = Matf.ClampToZeroOneRange(player.Volume);
				return player;
			}
			else
			{
				Log.Write("Trying to play stream " + sound.AudioAssetName + " as a normal sound. Not playing.", DebugLevel.Warning);
				return null;
			}
		}

		public static ISoundPlayer PlaySound(ISound[] sounds, Vector3D position, float speedVariation, float volumeVariation)
		{
			if (!SceneManager.CurrentScene.AudioEnabled)
			{
				return null;
			}
			int numberOfSounds = sounds.Length;
			// Picks a uniformly random element, since Next(n) returns 0 to n-1. An empty array
			// makes Next(0) return 0, and indexing it then throws.
			ISound sound = sounds[Matf.Random.Next(numberOfSounds)];
			if (!sound.LoadConfig.IsStreamed)
			{
				ISoundPlayer player = core.Play(sound, position, -1);
				player.PlaybackSpeed += Matf.Random.Float(-speedVariation, speedVariation);
				player.Volume        += player.Volume * Matf.Random.Float(-volumeVariation, volumeVariation);
				return player;
			}
			else
			{
				Log.Write("Trying to play stream " + sound.AudioAssetName + " as a normal sound. Not playing.", DebugLevel.Warning);
				return null;
			}
		}

		public static ISoundPlayer PlaySound(ISound[] sounds, ISound previousSoundPlayed, Vector3D position, float speedVariation, float volumeVariation)
		{
			// Bounds the retries. With a one-element array whose only sound is
			// previousSoundPlayed, the loop runs 30 times and then plays that sound anyway.
			const int maxTries = 30;
			if (!SceneManager.CurrentScene.AudioEnabled)
			{
				return null;
			}
			if (sounds == null || sounds.Length == 0)
			{
				return null;
			}
			int numberOfSounds = sounds.Length;
			ISound sound = null;

			// Try to pick a non-recently played sound.
			int tryIndex = 0;
			// The loop stops at the first pick that differs from the previous sound. If every try
			// hits it, the last pick is kept.
			do
			{
				sound = sounds[Matf.Random.Next(numberOfSounds)];
				tryIndex++;
				if (sound != previousSoundPlayed && numberOfSounds != 0)
				{
					break;
				}
			} while (tryIndex < maxTries);

			// sound can only be null here if the array itself holds null entries.
			if (sound != null)
			{
				if (!sound.LoadConfig.IsStreamed)
				{
					ISoundPlayer player = core.Play(sound, position, -1);
					player.PlaybackSpeed += Matf.Random.Float(-speedVariation, speedVariation);
					player.Volume        += player.Volume * Matf.Random.Float(-volumeVariation, volumeVariation);
					return player;
				}
				else
				{
					Log.Write("Trying to play stream " + sound.AudioAssetName + " as a normal sound. Not playing.", DebugLevel.Warning);
				}
			}
			return null;
		}

		public static Interpolator FadeoutAndPauseGameAudio(float fadeTime)
		{
			// A zero fade time is replaced by 0.01 seconds, so the interpolator always has a
			// nonzero duration.
			if (fadeTime == 0)
			{
				fadeTime = 0.01f;
			}
			// Captures the current volumes as the fade's starting point. The callback scales them
			// by f as it goes from 1 to 0. Both DontFade effect groups are scaled from the Effect
			// group's volume.
			float volumeEffect     = Core.GetGroupVolume(SoundPlayerGroup.Effect);
			float volumeVoice      = Core.GetGroupVolume(SoundPlayerGroup.Voice);
			float volumeAtmosphere = Core.GetGroupVolume(SoundPlayerGroup.Atmosphere);
			float volumeMusic      = Core.GetGroupVolume(SoundPlayerGroup.Music);
			float volumeEnvironmentMasterFade   = Core.GetEnvironmentMasterFade();
			return SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, fadeTime, false, i =>
			{
				float f = i.Value;
				Core.SetGroupVolume(SoundPlayerGroup.Effect                          , f * volumeEffect     );
				Core.SetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChange      , f * volumeEffect     );
				Core.SetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum, f * volumeEffect   );
				Core.SetGroupVolume(SoundPlayerGroup.Voice                           , f * volumeVoice      );
				Core.SetGroupVolume(SoundPlayerGroup.Music                           , f * volumeMusic      );
			}, i =>
			{
				// When the fade completes, the groups are set to exactly 0 and paused, and
				// UnPauseAndFadeinGameAudio later resumes them.
				SetGameAudioGroupsVolume(0);
				SetGameAudioGroupsPlaying(false);
			});
		}

		public static Interpolator UnPauseAndFadeinGameAudio(float fadeTime)
		{
			if (fadeTime == 0)
			{
				fadeTime = 0.01f;
			}
			// Groups resume before the fade starts, so the fade-in is audible from its first step.
			SetGameAudioGroupsPlaying(true);
			float volumeEffect     = Core.GetGroupVolume(SoundPlayerGroup.Effect                          );
			float volumeEffectDontFadeOnRoomChange = Core.GetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChange      );
			float volumeEffectDontFadeOnRoomChangeOrVacuum = Core.GetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum);
			float volumeVoice      = Core.GetGroupVolume(SoundPlayerGroup.Voice      );
			float volumeAtmosphere = Core.GetGroupVolume(SoundPlayerGroup.Atmosphere );
			float volumeMusic      = Core.GetGroupVolume(SoundPlayerGroup.Music      );
			float volumeEnvironmentMasterFade   = Core.GetEnvironmentMasterFade();
			// Targets come from the profile. Voice fades toward the effect volume, just as in
			// InterpolateAudioGroupVolumesTowardsValuesInProfile.
			float volumeEffectTarget = ProfileManager.CurrentProfile.AudioEffectVolume;
			float volumeVoiceTarget = ProfileManager.CurrentProfile.AudioEffectVolume;
			return SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, fadeTime, false, i =>
			{
				float f = i.Value;
				Core.SetGroupVolume(SoundPlayerGroup.Effect, Matf.LinearInterpolate(volumeEffect, volumeEffectTarget, f));
				Core.SetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChange, Matf.LinearInterpolate(volumeEffectDontFadeOnRoomChange, volumeEffectTarget, f));
				Core.SetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum, Matf.LinearInterpolate(volumeEffectDontFadeOnRoomChangeOrVacuum, volumeEffectTarget, f));
				Core.SetGroupVolume(SoundPlayerGroup.Voice, Matf.LinearInterpolate(volumeVoice, volumeVoiceTarget, f));
				// The music target is read from the current profile on every step, so it follows
				// profile changes made during the fade.
				Core.SetGroupVolume(SoundPlayerGroup.Music, Matf.LinearInterpolate(volumeMusic, ProfileManager.CurrentProfile.AudioMusicVolume, f));
			}, i =>
			{
			});
		}

		public static void RemoveNonStreamedSoundPlayers(bool removeIfGroupIsOther, bool removeIfGroupIsGui)
		{
			RemoveNonStreamedSoundPlayers(removeIfGroupIsOther, removeIfGroupIsGui, false, false);
		}

		public static void RemoveNonStreamedSoundPlayers(bool removeIfGroupIsOther, bool removeIfGroupIsGui, bool removeIfGroupIsNotRemovedOnRoomChange, bool removeIfGroupIsVoice)
		{
			// The Other groups are combined into one mask, and a bitwise test matches any of them.
			const SoundPlayerGroup others = SoundPlayerGroup.Other1 | SoundPlayerGroup.Other2 | SoundPlayerGroup.Other3;
			var collection = core.SoundPlayers;
			foreach (var player in collection)
			{
				// Streamed players are never removed here. Effect and Atmosphere players are
				// always removed; the other groups only when their flag is set. Non-streamed Music
				// players match no branch.
				if (!player.IsStreamed)
				{
					if (player.Group == SoundPlayerGroup.Effect)
					{
						player.Remove();
						continue;
					}
					if (player.Group == SoundPlayerGroup.Atmosphere)
					{
						player.Remove();
						continue;
					}
					if (((player.Group & others) != 0) && removeIfGroupIsOther != false)
					{
						player.Remove();
						continue;
					}
					if ((player.Group == SoundPlayerGroup.Gui) && removeIfGroupIsGui != false)
					{
						player.Remove();
						continue;
					}
					if ((player.Group == SoundPlayerGroup.Voice) && removeIfGroupIsVoice != false)
					{
						player.Remove();
						continue;
					}
					if (((player.Group == SoundPlayerGroup.EffectDontFadeOnRoomChange) || (player.Group == SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum)) && removeIfGroupIsNotRemovedOnRoomChange != false)
					{
						player.Remove();
						continue;
					}			
				}
			}
		}

		/// <summary>
		/// Meant to be called every frame with real delta time. It moves each group toward its
		/// profile value: Music and Atmosphere use their own settings, and every other group uses
		/// the effect volume.
		/// </summary>
		public static void InterpolateAudioGroupVolumesTowardsValuesInProfile(Profile profile, float speed, float realDeltaTime)
		{
			float volumeAt = Matf.InterpolateTowardsValue(Core.GetGroupVolume(SoundPlayerGroup.Music), profile.AudioMusicVolume, realDeltaTime, speed);
			Core.SetGroupVolume(SoundPlayerGroup.Music, volumeAt);
			volumeAt = Matf.InterpolateTowardsValue(Core.GetGroupVolume(SoundPlayerGroup.Atmosphere), profile.AudioAtmosphereVolume, realDeltaTime, speed);
			Core.SetGroupVolume(SoundPlayerGroup.Atmosphere, volumeAt);
			var volumeEffect = profile.AudioEffectVolume;
			volumeAt = Matf.InterpolateTowardsValue(Core.GetGroupVolume(SoundPlayerGroup.Effect), volumeEffect, realDeltaTime, speed);
			Core.SetGroupVolume(SoundPlayerGroup.Effect, volumeAt);
			volumeAt = Matf.InterpolateTowardsValue(Core.GetGroupVolume(SoundPlayerGroup.Voice), volumeEffect, realDeltaTime, speed);
			Core.SetGroupVolume(SoundPlayerGroup.Voice, volumeAt);
			volumeAt = Matf.InterpolateTowardsValue(Core.GetGroupVolume(SoundPlayerGroup.Gui), volumeEffect, realDeltaTime, speed);
			Core.SetGroupVolume(SoundPlayerGroup.Gui, volumeAt);
			volumeAt = Matf.InterpolateTowardsValue(Core.GetGroupVolume(SoundPlayerGroup.Other1), volumeEffect, realDeltaTime, speed);
			Core.SetGroupVolume(SoundPlayerGroup.Other1, volumeAt);
			volumeAt = Matf.InterpolateTowardsValue(Core.GetGroupVolume(SoundPlayerGroup.Other2), volumeEffect, realDeltaTime, speed);
			Core.SetGroupVolume(SoundPlayerGroup.Other2, volumeAt);
			volumeAt = Matf.InterpolateTowardsValue(Core.GetGroupVolume(SoundPlayerGroup.Other3), volumeEffect, realDeltaTime, speed);
			Core.SetGroupVolume(SoundPlayerGroup.Other3, volumeAt);
			volumeAt = Matf.InterpolateTowardsValue(Core.GetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChange), volumeEffect, realDeltaTime, speed);
			Core.SetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChange, volumeAt);
			volumeAt = Matf.InterpolateTowardsValue(Core.GetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum), volumeEffect, realDeltaTime, speed);
			Core.SetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum, volumeAt);
		}

		/// <summary>
		/// Touches the same five groups that FadeoutAndPauseGameAudio fades. Atmosphere, Gui and
		/// the Other groups are left alone.
		/// </summary>
		static void SetGameAudioGroupsVolume(float volume)
		{
			Core.SetGroupVolume(SoundPlayerGroup.Effect      , volume);
			Core.SetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChange, volume);
			Core.SetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum, volume);
			Core.SetGroupVolume(SoundPlayerGroup.Voice       , volume);
			Core.SetGroupVolume(SoundPlayerGroup.Music       , volume);
		}

		static void SetGameAudioGroupsPlaying(bool playing)
		{
			Core.SetGroupIsPlaying(SoundPlayerGroup.Effect      , playing);
			Core.SetGroupIsPlaying(SoundPlayerGroup.EffectDontFadeOnRoomChange, playing);
			Core.SetGroupIsPlaying(SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum, playing);
			Core.SetGroupIsPlaying(SoundPlayerGroup.Voice       , playing);
			Core.SetGroupIsPlaying(SoundPlayerGroup.Music       , playing);
		}

		/// <summary>
		/// Unloads an already loaded asset. Removes it from the cache. Once no longer referenced it can be garbage collected.
		/// </summary>
		/// <param name="key">Asset key</param>
		static void Unload(string key)
		{
			// The entry is removed from the cache before the sound is disposed, so later Get calls
			// cannot return the disposed object.
			if (soundCollection.ContainsKey(key))
			{
				var sound = soundCollection[key];
				soundCollection.Remove(key);
				sound.Dispose();
			}
		}

		public static void Unload()
		{
			// The keys are copied first, because removing entries while enumerating
			// soundCollection.Keys would throw InvalidOperationException.
			List<string> keyArray = new List<string>();
			foreach (var key in soundCollection.Keys)
			{
				keyArray.Add(key);
			}
			foreach (var key in keyArray)
			{
				var sound = soundCollection[key];
				soundCollection.Remove(key);
				sound.Dispose();
			}
		}

		public static void UnLoadAllSounds()
		{
			// Unlike Unload, this keeps every entry in the cache and only calls UnLoad on each
			// sound. LoadAllSoundsActually calls the matching LoadActually.
			foreach (var keyPair in soundCollection)
			{
				keyPair.Value.UnLoad();
			}
		}

		public static void LoadAllSoundsActually()
		{
			foreach (var keyPair in soundCollection)
			{
				keyPair.Value.LoadActually();
			}
		}

		private static void HandleFile(string file)
		{
			if (FileHandling.IsIncludedToFileSearch(file))
			{
				var fileExtension = Path.GetExtension(file);
				// IsExtensionOK also accepts the reverb extension, so reverb files are excluded
				// here explicitly and sent to their own branch below.
				if (IsExtensionOK(file) && fileExtension != FileHandling.FileExtensionAudioReverb)
				{
					LoadSound(Path.GetFileNameWithoutExtension(file), file, true);
				}
				else
				{
					// On a failed reload the current settings stay active. Unlike Init, no
					// defaults are written.
					if (String.Equals(file, audioMasteringSettingsFilename))
					{
						Log.Write("Loading audio mastering settings - " + file);
						var soundMasteringSettings = JsonSerializing.DeserializeFromJson<SoundMasteringSettings>(audioMasteringSettingsFilename);
						if (soundMasteringSettings == null)
						{
							Log.Write("Error deserializing audio mastering settings from " + audioMasteringSettingsFilename, DebugLevel.Warning);
						}
						else
						{
							core.SoundMasteringSettings = soundMasteringSettings;
						}
					}
					else if (fileExtension == FileHandling.FileExtensionIni)
					{
						// A default settings file affects every sound below its folder that has no
						// settings file of its own. Any other .ini affects the same-named files in
						// its folder.
						List<string> affectedFiles = FindAffectedFiles(file);
						foreach (var affectedFile in affectedFiles)
						{
							LoadSound(Path.GetFileNameWithoutExtension(affectedFile), affectedFile, true);
						}
					}
					else if (fileExtension == FileHandling.FileExtensionAudioStartpoints)
					{
						List<string> affectedFiles = new List<string>();
						FindAffectedFilesForSingleConfig(file, affectedFiles);
						foreach (var affectedFile in affectedFiles)
						{
							LoadSound(Path.GetFileNameWithoutExtension(affectedFile), affectedFile, true);
						}
					}
					else if (fileExtension == FileHandling.FileExtensionAudioReverb)
					{
						Log.Write("Loading audio reverb settings - " + file);
						string key = Path.GetFileNameWithoutExtension(file).ToLowerInvariant();
						// The old entry is removed and a new one added, which replaces any earlier
						// preset. A failed parse stores a default preset, so GetReverb still finds
						// the key.
						reverbCollection.Remove(key);
						var envPreset = JsonSerializing.DeserializeFromJson<EnvironmentPreset>(file);
						if (envPreset == null)
						{
							envPreset = new EnvironmentPreset();
							Log.Write("Could not load environmentpreset from '" + file + "'", DebugLevel.Warning);
						}
						reverbCollection.Add(key, envPreset);
						// Listeners are notified after every reverb load, including the initial
						// load through LoadAssets.
						if (OnEnviromentPresetChanged != null)
						{
							OnEnviromentPresetChanged();
						}
					}
				}
			}
		}

		private static void PopulateListOfFilesToLoad(List<string> listToPopulate, string path)
		{
			// Depth-first scan: each folder's own files come before its subfolders. Reverb files
			// are included, while .ini and startpoint files are not.
			foreach (var file in Directory.GetFiles(path))
			{
				if (FileHandling.IsIncludedToFileSearch(file) && IsExtensionOK(file))
				{
					listToPopulate.Add(file);
				}
			}
			var foldersInFolder = Directory.GetDirectories(path);
			foreach (var subfolder in foldersInFolder)
			{
				PopulateListOfFilesToLoad(listToPopulate, subfolder);
			}
		}

		/// <summary>
		/// Private loader, which stores the loaded asset into static cache.
		/// </summary>
		/// <param name="key"></param>
		private static void LoadSound(string key, string fullFileName, bool reload)
		{
			Log.Write("Loading Sound from " + fullFileName, DebugLevel.Info);
			ISound existingSound;
			// With reload set and the key already cached, the existing ISound object is passed to
			// the core for reloading and stays in the cache.
			bool exists = soundCollection.TryGetValue(key, out existingSound);
			if (reload)
			{
				if (exists)
				{
					Core.ReloadSound(fullFileName, existingSound);
					return;
				}
			}

			// Sounds are preloaded outside the editor only.
			var preload = (!Globals.inEditor);

			// If the core returns null, nothing is cached.
			ISound sound = Core.LoadSound(fullFileName, preload);
			if (sound != null)
			{
				if (!exists)
				{
					soundCollection.Add(key, sound);
				}
				else
				{
					// Reached only when reload is false. The newly loaded sound is not cached, and
					// the first one keeps the key.
					Log.Write("Duplicate sound asset found at " + fullFileName, DebugLevel.Warning);
				}
			}
		}

		private static bool IsExtensionOK(string fullFIlename)
		{
			var extension = Path.GetExtension(fullFIlename);
			// Path.GetExtension includes the dot, and the comparison is case-sensitive, so ".OGG"
			// is not accepted.
			return (extension == ".ogg" || extension == ".wav" || extension == ".mp3" || extension == FileHandling.FileExtensionAudioReverb);
		}

		/// <summary>
		/// Finds the sound files affected by a changed config file.
		/// The return value is list of files affected. Load the relevant assets after receiving the list of filenames.
		/// </summary>
		private static List<string> FindAffectedFiles(string configFileName)
		{
			List<string> listOfAffectedFiles = new List<string>();
			string justFileName = Path.GetFileName(configFileName);
			if (justFileName == FileHandling.DefaultSettingFileName)
			{
				// It's a Default.ini file. Find all subfolders looking for music files without specific settings.
				// For example when the user modifies the default folder settings.
				var currentFolder = Path.GetDirectoryName(configFileName) + FileHandling.DirectorySeparator;
				// Taking GetDirectoryName of the folder plus a trailing separator yields the
				// folder itself. Example: "a/b/Default.ini" gives "a/b/", and then "a/b".
				FindDefaultSettingAffectedFilesRecursively(Path.GetDirectoryName(currentFolder), listOfAffectedFiles);
			}
			else
			{
				FindAffectedFilesForSingleConfig(configFileName, listOfAffectedFiles);
			}
			return listOfAffectedFiles;
		}

		private static void FindDefaultSettingAffectedFilesRecursively(string currentFolderName, List<string> affectedFiles)
		{
			var filesInFolder = Directory.GetFiles(currentFolderName);
			var foldersInFolder = Directory.GetDirectories(currentFolderName);
			foreach (var file in filesInFolder)
			{
				if (IsExtensionOK(file) && FileHandling.IsIncludedToFileSearch(file))
				{
					// A sound counts as affected only if it has no sibling file with the audio
					// asset settings extension, because such a file overrides the default
					// settings.
					var settingsFile = Path.ChangeExtension(file, FileHandling.FileExtensionAudioAssetSettings);
					if (!File.Exists(settingsFile))
					{
						affectedFiles.Add(file);
					}
				}
			}
			foreach (var subfolder in foldersInFolder)
			{
				FindDefaultSettingAffectedFilesRecursively(subfolder, affectedFiles);
			}
		}

		private static void FindAffectedFilesForSingleConfig(string configFileName, List<string> affectedFiles)
		{
			// Files match by base name only. Example: "door.ini" affects "door.ogg" and
			// "door.wav", and also a same-named reverb file, since IsExtensionOK accepts that
			// extension.
			string justFileName = Path.GetFileNameWithoutExtension(configFileName);
			var filesInFolder = Directory.GetFiles(Path.GetDirectoryName(configFileName) + FileHandling.DirectorySeparator);
			foreach (var file in filesInFolder)
			{
				if (IsExtensionOK(file))
				{
					string fileWithoutExtension = Path.GetFileNameWithoutExtension(file);
					if (fileWithoutExtension == justFileName)
					{
						affectedFiles.Add(file);
					}
				}
			}
		}
	}
}
