/*
 * Stores a joint animation as per-frame, per-joint rotation and force tables plus a per-frame
 * vertical offset, and reads or writes it as an INI file. A header section holds the frame and
 * joint counts, speed, global force and one affected flag per joint. Each keyframe gets its own
 * section, named by its frame index. Only frames flagged in isKeyframe are written. On load, a
 * frame becomes a keyframe exactly when its section exists, so all other frames come back with
 * constructor defaults.
 */
using System;
using AdvanceMath;

namespace TE
{
	public class Animation
	{
		//keyframe saven
		private static readonly string headerSectionName = "conf";
		private static readonly string fileRotationPrefix = "a";
		private static readonly string fileForcePrefix = "f";
		private static readonly string fileYoffsetPrefix = "y";
		/// <summary>
		/// Shares its letter with fileRotationPrefix, but affected flags live in the header section
		/// and rotations live in frame sections, so the keys do not clash.
		/// </summary>
		private static readonly string fileAffectedPrefix = "a";
		private static readonly string fileSpeedPrefix = "speed";
		private static readonly string fileGlobalForcePrefix = "force";
		private static readonly string fileFramenumPrefix = "frames";
		private static readonly string fileJointnumPrefix = "parts";

		public readonly int jointNum;   // amount of different joints (e.g. BoxX)
		public readonly int frameNum;   // how many frames does it have
		public float speed;
		public float force;
		public float[,] rotationsFrameJoint;        // rad/timeScale FRAMECOUNT MAX_JOINTS
		public float[,] forcesFrameJoint;           // FRAMECOUNT MAX_JOINTS
		public float[] yoffsetFrame;                // FRAMECOUNT
		public bool[] affectedJoints;    // ignore joint or not MAX_JOINT
		public bool[] isKeyframe; // is this a key frame for a smooth curve
		
		/// <summary>
		/// Defaults are: speed and force 1, every joint affected, every per-frame force 1,
		/// rotations and offsets 0, and no keyframes.
		/// </summary>
		public Animation(int jointNum, int frameNum)
		{
			this.jointNum = jointNum;
			this.frameNum = frameNum;

			speed = 1;
			force = 1;
			rotationsFrameJoint = new float[frameNum, jointNum];
			forcesFrameJoint = new float[frameNum, jointNum];
			yoffsetFrame = new float[frameNum];
			affectedJoints = new bool[jointNum];
			isKeyframe = new bool[frameNum];
			for (int j = 0; j < jointNum; j++)
			{
				affectedJoints[j] = true;
				for (int f = 0; f < frameNum; f++)
					forcesFrameJoint[f, j] = 1;
			}
		}

		public bool HasKeyframes
		{
			get
			{
				for (int f = 0; f < frameNum; f++)
					if (isKeyframe[f]) return true;
				return false;
			}
		}

		public static Animation LoadFromFile(string fullFilename)
		{
			try
			{
				IniParser fileReader = new IniParser(fullFilename);
				// Missing counts fall back to 64 frames and 11 joints.
				int framenum = fileReader.GetSettingInt(headerSectionName, fileFramenumPrefix, 64);
				int jointnum = fileReader.GetSettingInt(headerSectionName, fileJointnumPrefix, 11);

				Animation animation = new Animation(jointnum, framenum);

				animation.speed = fileReader.GetSettingFloat(headerSectionName, fileSpeedPrefix, 1);
				animation.force = fileReader.GetSettingFloat(headerSectionName, fileGlobalForcePrefix, 1);

				for (int j = 0; j < jointnum; j++)
					animation.affectedJoints[j] = fileReader.GetSettingBool(headerSectionName, fileAffectedPrefix + j, true);
				
				for (int f = 0; f < framenum; f++)
				{
					// Inside this block, frameNum and jointNum are section and key strings that
					// shadow the count fields; SaveToFile uses the same names the same way.
					string frameNum = f.ToString();

					if (fileReader.SectionExists(frameNum))
					{
						
						for (int j = 0; j < jointnum; j++)
						{
							animation.isKeyframe[f] = true;
							
							string jointNum = j.ToString();
						
							// A key missing from an existing frame section reads as 0, and this
							// includes force.
							animation.rotationsFrameJoint[f, j] = fileReader.GetSettingFloat(frameNum, fileRotationPrefix +  jointNum, 0);
							animation.forcesFrameJoint[f, j] = fileReader.GetSettingFloat(frameNum, fileForcePrefix +  jointNum, 0);

						}
						animation.yoffsetFrame[f] = fileReader.GetSettingFloat(frameNum, fileYoffsetPrefix, 0);

					}
				}

				return animation;
			}
			catch (Exception)
			{
				// Any failure while reading is logged as a warning and the method returns null, so
				// callers must check the result.
				Log.Write("Couldn't load Animation " + fullFilename, DebugLevel.Warning);
			}
			return null;
		}

		public void SaveToFile(string fullFilename)
		{
			if (System.IO.File.Exists(fullFilename)) System.IO.File.Delete(fullFilename);
			IniParser fileSaver = new IniParser(fullFilename, true);
			fileSaver.AddSetting(headerSectionName, fileFramenumPrefix, frameNum);
			fileSaver.AddSetting(headerSectionName, fileJointnumPrefix, jointNum);

			fileSaver.AddSetting(headerSectionName, fileSpeedPrefix, speed);
			fileSaver.AddSetting(headerSectionName, fileGlobalForcePrefix, force);

			for (int j = 0; j < jointNum; j++)
				fileSaver.AddSetting(headerSectionName, fileAffectedPrefix + j, affectedJoints[j]);

			for (int f = 0; f < frameNum; f++)
				if (isKeyframe[f])
				{

					string frameNum = f.ToString();
					for (int j = 0; j < jointNum; j++)
					{
						string jointNum = j.ToString();

						fileSaver.AddSetting(frameNum, fileRotationPrefix + jointNum, rotationsFrameJoint[f, j]);
						fileSaver.AddSetting(frameNum, fileForcePrefix + jointNum, forcesFrameJoint[f, j]);
					}
					fileSaver.AddSetting(frameNum, fileYoffsetPrefix, yoffsetFrame[f]);
				}

			fileSaver.SaveSettings();
		}
	}

}
