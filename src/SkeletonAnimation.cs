/*
 * Holds a skeleton animation as a dictionary of per-joint keyframe tracks plus three separate
 * global tracks for x offset, y offset and angle. The Length and Speed setters push their value
 * into every track, and AddTrack gives each new track the animation's length. SaveToFile writes an
 * INI file with a "conf" section for length and speed, then one section per track with a key per
 * keyframe. LoadFromFile reads that layout back line by line: lines before the second section
 * header set length and speed, and each later header selects or creates a track that the following
 * keyframe lines fill.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TE
{
    

	/// <summary>
	/// Animation of a Skeleton.
	/// </summary>
	public class SkeletonAnimation
	{
		public static readonly int ANIMATION_TIMELINE_LENGTH_DEFAULT = 99;


		private int speed;
		public string name;
		private float _length;

		const string headerSectionName = "conf";
		
		/// <summary>
		/// Prefix of every keyframe key, as in "a12.5"; the loader drops this first character to
		/// get the position.
		/// </summary>
		const string fileRotationPrefix = "a";
		const string fileForcePrefix = "f";
		const string fileAffectedPrefix = "a";
		const string fileAnglePrefix = "angle";
		const string fileXoffsetPrefix = "xoffset";
		const string fileYoffsetPrefix = "yoffset";
		const string fileSpeedPrefix = "speed";
		const string fileLengthPrefix = "length";
		const string fileGlobalForcePrefix = "force";
		const string fileFramenumPrefix = "frames";
		const string fileJointnumPrefix = "parts";

		public AnimationTrack xOffsetTrack = new AnimationTrack();
		public AnimationTrack yOffsetTrack = new AnimationTrack();
		public AnimationTrack angleTrack = new AnimationTrack();
		
		/// <summary>
		/// Per-joint tracks keyed by joint or section name. The three global tracks are kept
		/// outside this dictionary and outside NumOfTracks.
		/// </summary>
		Dictionary<string, AnimationTrack> nameTimelines = new Dictionary<string, AnimationTrack>();
		
		public SkeletonAnimation()
		{
			this._length = ANIMATION_TIMELINE_LENGTH_DEFAULT;
		}

		public float Length
		{
			get
			{
				return this._length;
			}
			set
			{
				foreach (var pair in GetTracksWithGlobalTransformationTracks())
				{
					pair.Value.Length = value;
				}

				this._length = value;
			}
		}
		
		/// <summary>
		/// The dictionary is searched first, so a joint track named "xoffset", "yoffset" or "angle"
		/// shadows the global one. An unknown name returns null.
		/// </summary>
		public AnimationTrack GetAnimationTrackByName(string name)
		{
			AnimationTrack ret;

			bool hasIt = this.nameTimelines.TryGetValue(name, out ret);
			if (!hasIt)
			{
				switch (name)
				{
					case fileXoffsetPrefix: ret = this.xOffsetTrack; break;
					case fileYoffsetPrefix: ret = this.yOffsetTrack; break;
					case fileAnglePrefix: ret = this.angleTrack; break;
				}
			}

			return ret;
		}
		
		public Dictionary<string, AnimationTrack> GetTracks()
		{
			return this.nameTimelines;
		}
		
		/// <summary>
		/// Yields the dictionary tracks, then the three global tracks under the same section names
		/// the file uses.
		/// </summary>
		public IEnumerable<KeyValuePair<string, AnimationTrack>> GetTracksWithGlobalTransformationTracks()
		{
			foreach (var pair in this.nameTimelines)
			{
				yield return pair;
			}

			yield return new KeyValuePair<string, AnimationTrack>(fileXoffsetPrefix, this.xOffsetTrack);
			yield return new KeyValuePair<string, AnimationTrack>(fileYoffsetPrefix, this.yOffsetTrack);
			yield return new KeyValuePair<string, AnimationTrack>(fileAnglePrefix, this.angleTrack);
		}
		
		/// <summary>
		/// With replace, an existing track of that name is removed first, so NumOfTracks drops by
		/// one and rises by one again. Without replace, a name already present is left alone and
		/// the new track is ignored.
		/// </summary>
		public void AddTrack(string trackJointName, AnimationTrack track, bool replace)
		{
			if (replace)
			{
				if (this.nameTimelines.ContainsKey(trackJointName))
				{
					this.nameTimelines.Remove(trackJointName);
					this.NumOfTracks -= 1;
				}
				track.Length = this._length;
				this.nameTimelines.Add(trackJointName, track);	
				this.NumOfTracks += 1;
			}
			else
			{
				if (!this.nameTimelines.ContainsKey(trackJointName))
				{
					track.Length = this._length;
					this.nameTimelines.Add(trackJointName, track);
					this.NumOfTracks += 1;
				}
			}
		}
		
		public void RemoveTrack(string trackJointName)
		{
			if (this.nameTimelines.ContainsKey(trackJointName))
			{
				this.nameTimelines.Remove(trackJointName);
				this.NumOfTracks -= 1;
			}
		}
		
		public int Speed
		{
			get
			{
				return this.speed;
			}
			set
			{
				this.xOffsetTrack.Speed = value;
				this.yOffsetTrack.Speed = value;
				this.angleTrack.Speed = value;
				
				this.speed = value;
				
				foreach (var kvp in this.nameTimelines)
				{
					kvp.Value.Speed = this.speed;
				}
			}
		}
		
		/// <summary>
		/// Counts dictionary tracks only: AddTrack, RemoveTrack and the loader keep it updated.
		/// </summary>
		public int NumOfTracks
		{
			get;
			private set;
		}
		
		public void Reverse()
		{
			this.xOffsetTrack.Reverse();
			this.yOffsetTrack.Reverse();
			this.angleTrack.Reverse();
			
			foreach (var track in this.nameTimelines.Values)
			{
				track.Reverse();
			}
		}

		
		#region Serialization

		public void SaveToFile(string fullFilename)
		{
			// Deletes the old file first so the INI parser starts empty and no stale sections
			// survive.
			if (File.Exists(fullFilename))
			{
				File.Delete(fullFilename);
			}

			var ini = new IniParser(fullFilename, true);

			ini.AddSetting(headerSectionName, fileLengthPrefix, this.Length);
			ini.AddSetting(headerSectionName, fileSpeedPrefix, this.Speed);
			
			 foreach (var pair in this.nameTimelines)
			{
				var sectionName = pair.Key;
				var track = pair.Value;

				SaveAnimationTrack(ini, sectionName, track);
			}
			// Global tracks are written after the joint tracks, each under its fixed section name.
			SaveAnimationTrack(ini, fileXoffsetPrefix, this.xOffsetTrack);
			SaveAnimationTrack(ini, fileYoffsetPrefix, this.yOffsetTrack);
			SaveAnimationTrack(ini, fileAnglePrefix, this.angleTrack);

			ini.SaveSettings();
		}

		/// <summary>
		/// Returns an instance even on failure. If the file cannot be opened, only the name is set;
		/// if parsing throws, it holds whatever was read before the error.
		/// </summary>
		public static SkeletonAnimation LoadFromFile(string fullFilename)
		{
			var s = new SkeletonAnimation();

			var fileSeparator = new char[] { '=' };
			DataFileParser dataFile = null;

			try
			{

				dataFile = new DataFileParser(fullFilename, false, false);

				string name = Path.GetFileNameWithoutExtension(fullFilename);
				s.name = name;

				if (!dataFile.OpenedSuccesfully)
				{
					Log.Write("Couldn't open SkeletonAnimation '" + fullFilename + "' for reading.", DebugLevel.Warning);

					return s;
				}

				#region Initialize

				s.xOffsetTrack = new AnimationTrack();
				s.yOffsetTrack = new AnimationTrack();
				s.angleTrack = new AnimationTrack();

				#endregion

				// Counts "[" lines. Section 1 is the conf header, and each section from 2 on is a
				// track.
				byte numOfSections = 0;

				AnimationTrack timeline = null;

				string sectionName = null;

				string line;

				while (true)
				{
					line = dataFile.GetLineStringReturnEOLAtEnd();

					if (line == null)
					{
						break;
					}

					if (line.Length > 0)
					{
						if (line[0] == '[')
						{
							numOfSections++;

							#region Num of Sections is 2 ==> Timeline
							if (numOfSections >= 2)
							{
								if (line.Length > 2)
								{
									// Strips the brackets: "[leftArm]" gives "leftArm". A line of
									// two characters or fewer is used as the name unchanged.
									sectionName = line.Substring(1, line.IndexOf(']') - 1);
								}
								else
								{
									sectionName = line;
								}

								switch (sectionName)
								{
									case fileXoffsetPrefix:
										timeline = s.xOffsetTrack;

										timeline.Name = name;
										break;
									case fileYoffsetPrefix:
										timeline = s.yOffsetTrack;

										timeline.Name = name;
										break;
									case fileAnglePrefix:
										timeline = s.angleTrack;

										timeline.Name = name;
										break;
									default:
										if (s.nameTimelines.ContainsKey(sectionName))
										{
											timeline = s.nameTimelines[sectionName];
										}
										else
										{
											timeline = new AnimationTrack();

											timeline.Name = name;
											timeline.Speed = s.Speed;

											s.nameTimelines.Add(sectionName, timeline);
										}
										// Counted for each non-global track header, including one
										// whose name is already in the dictionary.
										s.NumOfTracks += 1;
										break;
								}
								// Gives the track the length read from the conf section, which
								// comes before any track section.
								timeline.Length = s.Length;
							}
							#endregion
						}

						#region Num of Sections is less than 2
						else if (numOfSections < 2)
						{
							if (line.Contains(fileLengthPrefix))
							{
								// Skips the key and its "=": "length=120" gives "120".
								string lengthString = line.Substring(fileLengthPrefix.Length + 1);
								s.Length = ValueTypeStringConverter.Float(lengthString);

								s.xOffsetTrack.Length = s.Length;
								s.yOffsetTrack.Length = s.Length;
								s.angleTrack.Length = s.Length;
								
							}
							else if (line.Contains(fileSpeedPrefix))
							{
								string speedString = line.Substring(fileSpeedPrefix.Length + 1);
								s.Speed = ValueTypeStringConverter.Int(speedString);

								s.xOffsetTrack.Speed = s.speed;
								s.yOffsetTrack.Speed = s.speed;
								s.angleTrack.Speed = s.speed;
							}
						}
						#endregion

						#region Num of Sections is 2 or more ==> Timeline
						else
						{
							// A keyframe line such as "a12.5=0.3" splits on "=". Dropping the
							// first character gives position 12.5, read with the invariant culture
							// that SaveAnimationTrack writes with.
							string[] keyframeInfo = line.Split(fileSeparator);

							float position = float.Parse(keyframeInfo[0].Substring(1), System.Globalization.CultureInfo.InvariantCulture);

							float value = ValueTypeStringConverter.Float(keyframeInfo[1]);
							Keyframe keyframe = new Keyframe();

							keyframe.PositionOnTimeline = position;
							keyframe.value = value;

							// Needs a preceding track header; before one, timeline is null and the
							// exception is logged by the catch below.
							timeline.AddKeyFrameToPosition(keyframe, position);
						}
						#endregion
					}
				}
			}
			catch (System.Exception ex)
			{
				ex.Handle();
				
				Log.Write("Couldn't parse SkeletonAnimation " + fullFilename, DebugLevel.Warning);
			}
			finally
			{
				if (dataFile != null)
				{
					dataFile.Close();
				}
			}

			return s;
		}
		
		/// <summary>
		/// Keyframes form a circular linked list from FirstKeyframe. The loop writes each one until
		/// it wraps back to the start, and an empty track writes nothing.
		/// </summary>
		static void SaveAnimationTrack(IniParser ini, string sectionName, AnimationTrack track)
		{
			var keyframe = track.FirstKeyframe;
			if (keyframe != null)
			{
				do
				{
					string position = keyframe.PositionOnTimeline.ToString(System.Globalization.CultureInfo.InvariantCulture);

					ini.AddSetting(sectionName, fileRotationPrefix + position, keyframe.value);

					keyframe = keyframe.next;
				}
				while (keyframe != track.FirstKeyframe);
			}
		}

		#endregion


		/// <summary>
		/// _length is copied straight into the field, bypassing the setter. Then AddTrack without
		/// replace stamps that length on each copied joint track and rebuilds NumOfTracks.
		/// </summary>
		public SkeletonAnimation GetCopy()
		{
			var copy = new SkeletonAnimation();
			
			// Set while the copy still has its default tracks, so the global tracks set here are
			// replaced by the copies below.
			copy.Speed = this.Speed;
			
			copy._length = this._length;
			copy.name = this.name;
			
			copy.xOffsetTrack = this.xOffsetTrack.GetCopy();
			copy.yOffsetTrack = this.yOffsetTrack.GetCopy();
			copy.angleTrack = this.angleTrack.GetCopy();
			
			foreach (var kvp in this.nameTimelines)
			{
				copy.AddTrack(kvp.Key, kvp.Value.GetCopy(), false);
			}
			
			return copy;
		}

	}
}
