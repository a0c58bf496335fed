/*
 * Holds the playback settings of one sound and fills them from an INI settings file, which is
 * found next to the sound or in a parent folder, plus an optional start-points file. LoadFrom
 * creates a default struct and fills it in place through LoadFrom_Private. That method calls
 * FindSettingFile to pick the INI file, reads the SoundSettings section with a fallback default
 * for each key, and returns the load-time options through the out SoundLoadConfig. GetCopy gives
 * players a value copy of the defaults with only the volume changed.
 */
namespace TE
{
	using System;
	using System.Linq;
	using System.IO;
	using System.Collections.Generic;
	
	/// <summary>
	/// Because this is a struct, assigning it copies every field, but the StartingPoints array is
	/// shared between copies since only its reference is copied.
	/// </summary>
	public struct SoundPlayConfig
	{
		public bool IsLooping;
		public byte Priority;
		public SoundPlayerGroup SoundPlayerGroup;
		public float Volume;
		public float MinVolume;
		public float MaxVolume;
		public float MinDistance;
		public float MaxDistance;
		public float PitchRandomness;
		public float VolumeRandomness;
		public float PlaybackSpeedChangeMultiplier;
		/// <summary>
		/// Loop range bounds are given in PCM samples. The default of -1, or any value not above 0,
		/// means the bound is unset, and FMod_SoundPlayer.Update then uses sample 0 or the full
		/// sound length instead.
		/// </summary>
		public float CustomLoopRangeStartSamplesPCM;
		public float CustomLoopRangeEndSamplesPCM;
		/// <summary>
		/// This stays null when no start-points file exists or it can't be read. Otherwise it holds
		/// the floats read line by line until the first failed read, and it can be empty.
		/// </summary>
		public float[] StartingPoints;
		
		/// <summary>
		/// The filling happens through an instance method because it assigns the struct's own
		/// fields; the filled copy is what gets returned.
		/// </summary>
		public static SoundPlayConfig LoadFrom (string fullFilename, out SoundLoadConfig loadConfig)
		{
			SoundPlayConfig cfg = new SoundPlayConfig ();
			cfg.LoadFrom_Private (fullFilename, out loadConfig);
			return cfg;
		}
		
		/// <summary>
		/// The lookup tries, in order, a file with the sound's own name and the settings extension,
		/// then the default settings file in the sound's folder, then the default settings file in
		/// each parent folder. For Audio/Sfx/shot.wav it tries the sound-named file in Sfx, then
		/// the default file in Sfx, then in Audio, and so on upward.
		/// </summary>
		public static string FindSettingFile (string fullSoundPathAndName)
		{
			string fileName = Path.ChangeExtension (Path.GetFileName (fullSoundPathAndName), FileHandling.FileExtensionAudioAssetSettings);
			string directoryName = Path.GetDirectoryName (fullSoundPathAndName) + FileHandling.DirectorySeparator;
			string foundSettingFullPath = directoryName + fileName;
			// The loop ends once the last built path exists or GetDirectoryName has returned null
			// at a filesystem root. In the second case the returned path may not exist.
			while (!File.Exists (foundSettingFullPath) && directoryName != null) {
				foundSettingFullPath = directoryName + FileHandling.DefaultSettingFileName;
				if (!File.Exists (foundSettingFullPath)) {
					directoryName = Path.GetDirectoryName (directoryName);
					// This only logs when the climb reaches the data root folder; the climb itself
					// continues past it.
					if (directoryName + FileHandling.DirectorySeparator == FileHandling.PathData) {
						Log.Write ("Could not find config file for the sound " + fullSoundPathAndName, DebugLevel.Error);
					}
					foundSettingFullPath = directoryName + FileHandling.DirectorySeparator + FileHandling.DefaultSettingFileName;
				}
			}
			return foundSettingFullPath;
		}
		

		/// <summary>
		/// Only the copy gets the new volume; this instance is left unchanged.
		/// </summary>
		public SoundPlayConfig GetCopy (float copyVolume)
		{
			SoundPlayConfig spc = this;
			spc.Volume = copyVolume;
			return spc;
		}

		private void LoadFrom_Private (string fullFilename, out SoundLoadConfig loadConfig)
		{
			string settingSectionPropertyName = "SoundSettings";
			
			// reading settings from ini file
			string foundFilePath = FindSettingFile(fullFilename);
			// A fresh SoundLoadConfig gives every out field its default before the reads below.
			loadConfig = new SoundLoadConfig();
			var parser = new IniParser (foundFilePath, false);
			this.IsLooping = parser.GetSettingBool (settingSectionPropertyName, "isLoopingDefault", false);
			this.Priority = parser.GetSettingByte(settingSectionPropertyName, "priorityDefault", 128);
			var newPlayerGroup = parser.GetSettingString(settingSectionPropertyName, "soundPlayerGroupDefault", "Effect");
			// Group names are matched exactly and are case-sensitive. An unknown name only logs a
			// warning and leaves SoundPlayerGroup at the enum's zero value.
			switch(newPlayerGroup)
			{
				case "Atmosphere":
					this.SoundPlayerGroup = SoundPlayerGroup.Atmosphere;
					break;
				case "Music":
					this.SoundPlayerGroup = SoundPlayerGroup.Music;
					break;
				case "Effect":
					this.SoundPlayerGroup = SoundPlayerGroup.Effect;
					break;					
				case "EffectDontFadeOnRoomChange":
					this.SoundPlayerGroup = SoundPlayerGroup.EffectDontFadeOnRoomChange;
					break;
				case "EffectDontFadeOnRoomChangeOrVacuum":
					this.SoundPlayerGroup = SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum;
					break;
				case "Gui":
					this.SoundPlayerGroup = SoundPlayerGroup.Gui;
					break;
				case "Other1":
					this.SoundPlayerGroup = SoundPlayerGroup.Other1;
					break;
				case "Other2":
					this.SoundPlayerGroup = SoundPlayerGroup.Other2;
					break;
				case "Other3":
					this.SoundPlayerGroup = SoundPlayerGroup.Other3;
					break;
				case "Voice":
					this.SoundPlayerGroup = SoundPlayerGroup.Voice;
					break;
				default:
					Log.Write("Incompatible soundPlayerGroup value " + newPlayerGroup + " defined in " + foundFilePath, DebugLevel.Warning);
					break;
			}
			this.Volume = parser.GetSettingFloat (settingSectionPropertyName, "volumeDefault", 1.0f);
			this.MaxVolume = parser.GetSettingFloat (settingSectionPropertyName, "maxVolumeDefault", 1.0f);
			this.MinVolume = parser.GetSettingFloat (settingSectionPropertyName, "minVolumeDefault", 0.0f);
			this.MaxDistance = parser.GetSettingFloat (settingSectionPropertyName, "maxDistanceDefault", 1000.0f);
 			this.MinDistance = parser.GetSettingFloat (settingSectionPropertyName, "minDistanceDefault", 0.0f);
			// ReportUnfoundSettings is off only while the optional keys below are read. It is
			// switched back on before isStreamed and is3DDefault.
			parser.ReportUnfoundSettings = false;
			// FMod_SoundPlayer.Update uses this as the blend factor between normal speed and game
			// speed for Effect sounds.
			this.PlaybackSpeedChangeMultiplier = parser.GetSettingFloat (settingSectionPropertyName, "playbackSpeedChangeMultiplier", 0.8f);
			this.CustomLoopRangeStartSamplesPCM = parser.GetSettingFloat (settingSectionPropertyName, "customLoopRangeStartSamples", -1.0f);
			this.CustomLoopRangeEndSamplesPCM = parser.GetSettingFloat (settingSectionPropertyName, "customLoopRangeEndSamples", -1.0f);
			loadConfig.LoadOnDemand = parser.GetSettingBool (settingSectionPropertyName, "loadOnDemand", false);
			loadConfig.UnloadAfterPlayed = parser.GetSettingBool (settingSectionPropertyName, "unloadAfterPlayed", false);
			parser.ReportUnfoundSettings = true;
			loadConfig.IsStreamed = parser.GetSettingBool (settingSectionPropertyName, "isStreamed", false);
			loadConfig.Is3D = parser.GetSettingBool (settingSectionPropertyName, "is3DDefault", true);
			
			// reading audio start points
			
			string startPointsFilePath = Path.ChangeExtension(fullFilename, FileHandling.FileExtensionAudioStartpoints);
			// A missing start-points file is not an error: StartingPoints simply stays null and
			// nothing is logged.
			if (File.Exists(startPointsFilePath)) {
				try {
					DataFileParser startPointsFile = new DataFileParser(startPointsFilePath, false, false);
					if (startPointsFile.OpenedSuccesfully) {
						List<float> startPointsList = new List<float>();
						bool success;
						// Reading ends the first time GetLineFloat sets success to false, and that
						// failed value is discarded.
						float foundValue = startPointsFile.GetLineFloat(out success);
						while (success) {
							startPointsList.Add(foundValue);
							foundValue = startPointsFile.GetLineFloat(out success);
						}
						this.StartingPoints = startPointsList.ToArray();
					}
					else {
						Log.Write("Could not read audio startpoints from " + startPointsFilePath, DebugLevel.Warning);
					}
				}
				catch (Exception) {
					Log.Write("Could not read audio startpoints from " + startPointsFilePath, DebugLevel.Warning);
				}
			}
		}
	}
}
