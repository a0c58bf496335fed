/*
 * Holds a two-dimensional tree of bones linked by joints, drives it from blended animation tracks,
 * and saves or loads it as text. AddAnim feeds each animation to three root-offset blenders and to
 * every joint that has a track with its name. Each frame, UpdateAnimations advances those tracks
 * and walks down from RootBone, turning joint offsets and angles into a world position and angle
 * on every bone it reaches; UpdateIK and UpdateFade then act on that same tree. The face sign (+1
 * or -1) mirrors X offsets and joint angles in every walk. Bones and joints sit in lists and in
 * name dictionaries that the Add, Remove and On...Renamed methods keep in step, and Serialize and
 * DeSerialize turn the tree into nested brace-delimited records and back.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;


namespace TE
{
	/// <summary>
	/// Implements the serializable-type contract through Serialize and DeSerialize further down;
	/// DeSerialize builds a new Skeleton rather than filling this one.
	/// </summary>
	public class Skeleton : ITrueEngineSerializableDataType
	{
		/// <summary>
		/// World point that the root X/Y offset tracks are added to in UpdateAnimations, after
		/// being rotated by the root angle.
		/// </summary>
		public Vector3D basePosition;
		/// <summary>
		/// Base angle in degrees. The root angle track is added to it, and the sum is converted to
		/// radians before the tree walk.
		/// </summary>
		public float degreeBaseAngle;
		/// <summary>
		/// Start of every recursive walk (animation, IK, debug drawing, serialization).
		/// UpdateAnimations and UpdateIK do nothing when it is null.
		/// </summary>
		public Bone RootBone;
		
		private AnimationInterpolation interpolation;

		/// <summary>
		/// Blenders for the root's own X, Y and angle offsets. Their CurrentValue is read after
		/// AdvanceAnimations, so the three always move together in the AddAnim, SetCurrentFrame and
		/// UpdateAnimations calls.
		/// </summary>
		public TimelineBlender rootXOffsetTimeline = new TimelineBlender();
		public TimelineBlender rootYOffsetTimeline = new TimelineBlender();
		public TimelineBlender rootAngleOffsetTimeline = new TimelineBlender();
		
		/// <summary>
		/// Name lookups. Inside this class, jointsByName is added to by AddJoint and
		/// OnJointRenamed, and bonesByName only by OnBoneRenamed; a bone or joint missing from them
		/// still animates but cannot be found by name.
		/// </summary>
		private Dictionary<string, Bone> bonesByName = new Dictionary<string, Bone>();
		private Dictionary<string, AnimationJoint> jointsByName = new Dictionary<string, AnimationJoint>();

		/// <summary>
		/// Ordered ownership lists. The joint order decides which joint gets an animation's
		/// finished action in AddAnim.
		/// </summary>
		private List<AnimationJoint> joints = new List<AnimationJoint>();
		private List<Bone> bones = new List<Bone>();
		
		/// <summary>
		/// Mirroring sign, +1 or -1, multiplied into every X offset and local joint angle. Flip
		/// casts it to FacingDirection, so that enum's values must match these two numbers.
		/// </summary>
		private int face = 1;
		private FacingDirection facingDirection = FacingDirection.Right;
		/// <summary>
		/// The bone fade speed starts at 5; the FadeSpeed property can change it later.
		/// </summary>
		public Skeleton()
		{
			boneVisiblityFader.FadeSpeedMultiplier = 5.0f;
		}
		
		/// <summary>
		/// Joint names that take the alternative fade-in time in AddAnim. It is replaced as a whole
		/// by SetAlternativeInterpolationSpeedJoints.
		/// </summary>
		private HashSet<string> alternativeInterpolationSpeedJoints = new HashSet<string>();
		

		/// <summary>
		/// The overloads below fill in defaults for the full AddAnim: fade time 0, start frame 0,
		/// no finished action, and the alternative fade time equal to the normal one unless it is
		/// given.
		/// </summary>
		public void AddAnim(SkeletonAnimation anim)
		{
			AddAnim(anim, 0, 0, 0, null);
		}
		public void AddAnim(SkeletonAnimation anim, float fadeInTime)
		{
			AddAnim(anim, fadeInTime, fadeInTime, 0, null);
		}
		public void AddAnim(SkeletonAnimation anim, float fadeInTime, int startFrame)
		{
			AddAnim(anim, fadeInTime, fadeInTime, startFrame, null);
		}
		public void AddAnim(SkeletonAnimation anim, float fadeInTime, float fadeInTimeAlternative,int startFrame)
		{
			AddAnim(anim, fadeInTime, fadeInTimeAlternative, startFrame, null);
		}
		/// <summary>
		/// Blends anim in on top of whatever is playing, fading the others out over the given time.
		/// The root blenders always use fadeInTime, even when fadeInTimeAlternative differs. Joints
		/// whose name has no track in anim keep their current animations unchanged.
		/// </summary>
		public void AddAnim(SkeletonAnimation anim, float fadeInTime, float fadeInTimeAlternative, int startFrame, Action animationFinishedActionToBeAddedToFirstAnimatedJoint)
		{
			rootXOffsetTimeline.AddAnimationFadingOutOthers(anim.xOffsetTrack, startFrame, fadeInTime);
			rootYOffsetTimeline.AddAnimationFadingOutOthers(anim.yOffsetTrack, startFrame, fadeInTime);
			rootAngleOffsetTimeline.AddAnimationFadingOutOthers(anim.angleTrack, startFrame, fadeInTime);
			
			for(int i=0, iEnd = joints.Count; i<iEnd;i++)
			{
				AnimationJoint j = joints[i];
				string jointName = j.Name;
				
				// The lookup is by joint name, so a joint with a null name or a name missing from
				// the animation is skipped.
				AnimationTrack a = anim.GetAnimationTrackByName(jointName);
				if(a != null)
				{
					if(alternativeInterpolationSpeedJoints.Contains(jointName))
					{
						j.AddAnimation(a, startFrame, fadeInTimeAlternative);
					}
					else
					{
						j.AddAnimation(a, startFrame, fadeInTime);
					}
					
					// The finished action is attached only to the first joint, in list order, that
					// received a track, and the local is then cleared so no other joint gets it.
					// If no joint matches, the action is never attached anywhere.
					if(animationFinishedActionToBeAddedToFirstAnimatedJoint != null)
					{
						j.AddAnimationFinishedAction(animationFinishedActionToBeAddedToFirstAnimatedJoint);
						animationFinishedActionToBeAddedToFirstAnimatedJoint = null;
					}
				}
					
			}
		}
		
		/// <summary>
		/// Forwards to every root blender and every joint. A joint applies this to its own
		/// latest-added animation, which may come from an earlier AddAnim if the last call had no
		/// track for that joint.
		/// </summary>
		public void MakeLatestAddedAnimationSlowdownInEnd(float slowdownStartPosPercentageOfAnimationLength)
		{
			rootXOffsetTimeline.MakeLatestAddedAnimationSlowdownInEnd(slowdownStartPosPercentageOfAnimationLength);
			rootYOffsetTimeline.MakeLatestAddedAnimationSlowdownInEnd(slowdownStartPosPercentageOfAnimationLength);
			rootAngleOffsetTimeline.MakeLatestAddedAnimationSlowdownInEnd(slowdownStartPosPercentageOfAnimationLength);
			

			for(int i=0, iEnd = joints.Count; i<iEnd;i++)
			{
				AnimationJoint j = joints[i];
				j.MakeLatestAddedAnimationSlowdownInEnd(slowdownStartPosPercentageOfAnimationLength);
			}
		}


		/// <summary>
		/// Adds the joint to the list in every case, but adds it to the name map only when the name
		/// is non-null and not already taken. With duplicate names the first joint keeps the lookup
		/// slot.
		/// </summary>
		public void AddJoint(AnimationJoint joint)
		{
			joint.owningSkeleton = this;

			string jointName = joint.Name;
			if(jointName != null && !jointsByName.ContainsKey(jointName))
			{
				jointsByName.Add(jointName, joint);
			}
			
			joints.Add(joint);
		}
		/// <summary>
		/// Returns null when the name is not mapped. A null name makes Dictionary.TryGetValue throw
		/// ArgumentNullException.
		/// </summary>
		public AnimationJoint GetJoint(string name)
		{
			AnimationJoint r;
			jointsByName.TryGetValue(name, out r);
			
			return r;
		}
		/// <summary>
		/// Returns the live list, not a copy. Adding to it directly skips setting owningSkeleton
		/// and the name map.
		/// </summary>
		public List<AnimationJoint> GetJoints()
		{
			return joints;
		}
		/// <summary>
		/// Removes the joint from the list and the name map, then removes its whole child subtree
		/// through RemoveBone, which removes that bone's own child joints in turn, and only then
		/// calls the joint's own Remove.
		/// </summary>
		public void RemoveJoint(AnimationJoint joint)
		{
			joints.Remove(joint);

			// The dictionary is changed inside its own foreach. The break right after Remove stops
			// enumeration before .NET would throw for a modified collection. Only the first key
			// mapping to this joint is removed.
			foreach(var v in jointsByName)
			{
				if(v.Value == joint)
				{
					jointsByName.Remove(v.Key);
					break;
				}
			}
			
			if(joint.ChildBone != null)
			{
				RemoveBone(joint.ChildBone);
			}
			
			joint.Remove();
		}
		
		/// <summary>
		/// Called on a rename. The old key is dropped and the new one added. Dictionary.Add throws
		/// if another entry already holds the new name, unlike AddJoint, which silently skips
		/// duplicates.
		/// </summary>
		internal void OnJointRenamed(AnimationJoint joint, string oldName)
		{
			if(!string.IsNullOrEmpty(oldName))
				jointsByName.Remove(oldName);
			if(!string.IsNullOrEmpty(joint.Name))
				jointsByName.Add(joint.Name, joint);
		}

		/// <summary>
		/// Sets ownership only. Whether the bone appears in bonesByName depends on OnBoneRenamed
		/// being called.
		/// </summary>
		public void AddBone(Bone bone)
		{
			bone.owningSkeleton = this;
			bones.Add(bone);
		}
		/// <summary>
		/// Used by the factory and by deserialization. It assigns Name after owningSkeleton is set,
		/// so a rename callback to this skeleton can register the name.
		/// </summary>
		private void AddBone(Bone bone, string name)
		{
			bone.owningSkeleton = this;
			bone.Name = name;
			bones.Add(bone);
		}
		/// <summary>
		/// Returns null for an unknown name; a null name throws like GetJoint.
		/// </summary>
		public Bone GetBone(string name)
		{
			Bone b;
			bonesByName.TryGetValue(name, out b);
			return b;
		}
		public List<Bone> GetBones()
		{
			return bones;
		}
		/// <summary>
		/// Unlinks the bone from its parent joint and removes every child joint, along with each
		/// one's subtree, before the bone's own Remove.
		/// </summary>
		public void RemoveBone(Bone bone)
		{
			bones.Remove(bone);
			
			foreach( var v in bonesByName)
			{
				if(v.Value == bone)
				{
					bonesByName.Remove(v.Key);
					break;
				}
			}
			
			
			if(bone.ParentJoint != null)
			{
				bone.ParentJoint.ChildBone = null;
			}
	
			
			List<AnimationJoint> childJoints = bone.GetChildJoints();
			// Walking backwards keeps the lower indices valid if removing a joint also takes it
			// out of this same list.
			for(int i = childJoints.Count-1; i > -1; i--)
			{
				AnimationJoint j = childJoints[i];
				RemoveJoint(j);
			}
			
			
			bone.Remove();
		}
		
		/// <summary>
		/// Same rule as OnJointRenamed: Add throws if the new name is already mapped to another
		/// bone.
		/// </summary>
		internal void OnBoneRenamed(Bone bone, string oldName)
		{
			if(!string.IsNullOrEmpty(oldName))
				bonesByName.Remove(oldName);
			if(!string.IsNullOrEmpty(bone.Name))
				bonesByName.Add(bone.Name, bone);
		}

		/// <summary>
		/// Setting the same direction only stores it. Setting the other one calls Flip, which
		/// toggles face and recomputes the pose at once.
		/// </summary>
		public FacingDirection FacingDirection
		{
			get{return facingDirection;}
			set 
			{
				facingDirection = value;
				if(face != (int)value)
				{
					Flip();
				}
			}
		}

		/// <summary>
		/// Toggles face and pushes the new direction to every bone. Because face also multiplies
		/// offsets and angles in the walks, positions are recomputed right away.
		/// </summary>
		public void Flip()
		{
			this.face *= -1; // 1 -> -1 | -1 -> 1
			
			facingDirection = (FacingDirection)face;
			for(int i=0, iEnd = bones.Count; i<iEnd;i++)
			{
				bones[i].XScale *= -1;
				bones[i].XScale *= -1;
				bones[i].Face = facingDirection;
			}
			
			// A delta of zero rebuilds world positions with the new face without moving any
			// animation forward.
			UpdateAnimations(0);
		}
		
		/// <summary>
		/// Finds timelines by the animation's name in each root blender and each joint. Where that
		/// animation was never added, or a joint had no track for it, the lookup is null and is
		/// skipped.
		/// </summary>
		public void SetAnimSpeedMultiplier(SkeletonAnimation anim, float spd)
		{
			string name = anim.name;
			
			Timeline t = rootXOffsetTimeline.GetTimeline(name);
			if(t != null) t.AnimationSpeedMultiplier = spd;
			t = rootYOffsetTimeline.GetTimeline(name);
			if(t != null) t.AnimationSpeedMultiplier = spd;
			t = rootAngleOffsetTimeline.GetTimeline(name);
			if(t != null) t.AnimationSpeedMultiplier = spd;
			
			for(int i=0, iEnd = joints.Count; i<iEnd; i++)
			{
				t = joints[i].GetTimeline(name);
				if(t != null)
				{
					t.AnimationSpeedMultiplier = spd;
				}
			}
		}

		/// <summary>
		/// The setter copies the value onto every joint in the list at that moment.
		/// </summary>
		public AnimationInterpolation Interpolation
		{
			get{return interpolation;}
			set
			{
				interpolation = value;
				
				foreach(AnimationJoint j in joints)
				{
					j.Interpolation = value;
				}
			}
		}

		/// <summary>
		/// Set only by UpdateAnimations and read back as the root bone's center.
		/// </summary>
		public Vector3D RootWorldPosition{get; private set;}
		public float RootWorldAngle{get; private set;}

		/// <summary>
		/// Jumps the joints and root blenders to a frame position. World positions stay stale until
		/// the next UpdateAnimations.
		/// </summary>
		public void SetCurrentFrame(float position)
		{
			for(int i=0, iEnd = joints.Count; i<iEnd;i++)
			{
				AnimationJoint j = joints[i];
				j.SetFrame(position);
			}

			rootXOffsetTimeline.SetPositionOnTimelines(position);
			rootYOffsetTimeline.SetPositionOnTimelines(position);
			rootAngleOffsetTimeline.SetPositionOnTimelines(position);
		}
		public void UpdateAnimations(float deltaTime)
		{
			rootXOffsetTimeline.AdvanceAnimations(deltaTime);
			rootYOffsetTimeline.AdvanceAnimations(deltaTime);
			rootAngleOffsetTimeline.AdvanceAnimations(deltaTime);

			// Degrees: base angle plus the blended root angle. It is converted to radians for the
			// rotation and for the walk below.
			RootWorldAngle = degreeBaseAngle + rootAngleOffsetTimeline.CurrentValue;

			// Only the X offset is mirrored by face. For example, base (100,200), offsets (10,5),
			// angle 0 and face -1 give (90,205).
			RootWorldPosition = 
				basePosition + 
				new Vector2D(rootXOffsetTimeline.CurrentValue * face, rootYOffsetTimeline.CurrentValue).Rotated(-Matf.ToRadians(RootWorldAngle));

			UpdateAnimations(RootBone, RootWorldPosition, Matf.ToRadians(RootWorldAngle), deltaTime);
		}

		/// <summary>
		/// Pre-order walk. Each bone's world pose is stored before its child joints are processed,
		/// so every child is placed from its parent's final position and angle in this pass.
		/// </summary>
		private void UpdateAnimations(Bone bone, Vector3D posOffsetBoneCenter, float radianAngleOffset, float deltaTime)
		{
			if(bone == null) return;
			
			// A NaN angle is replaced by 0, so this bone and everything below it still get finite
			// angles.
			if(float.IsNaN(radianAngleOffset)) radianAngleOffset = 0;

			// The pose is written to both the before-IK fields and the current fields. Anything
			// that later changes the current ones can still read the animated pose.
			bone.worldPosBeforeIK = posOffsetBoneCenter.ToVector2D();
			bone.CurrentWorldPos = posOffsetBoneCenter;
			
			bone.worldAngleBeforeIK = Matf.ToDegrees(radianAngleOffset);
			bone.CurrentWorldAngle = bone.worldAngleBeforeIK;

			List<AnimationJoint> childJoints = bone.GetChildJoints();
			for(int i=0, iEnd = childJoints.Count; i<iEnd;i++)
			{
				AnimationJoint j = childJoints[i];
				
				// The joint is advanced before its LocalAngleRadians is read, so the child uses
				// this frame's angle.
				j.AdvanceAnimation(deltaTime);
				
				// Bone angles turn counter-clockwise on screen, where y grows downwards, so the
				// offsets turn by the negated angle.
				Vector2D offsetFromParentCenter = j.OffsetFromParentBoneCenter;
				// Mirrors the attachment point. The head joint's (30,-47) becomes (-30,-47) when
				// face is -1, before rotation.
				offsetFromParentCenter.X *= face;
				offsetFromParentCenter.Rotate(-radianAngleOffset);
				
				Vector3D jointPosition = posOffsetBoneCenter + offsetFromParentCenter;
				j.worldPosition = jointPosition;

				// The child's absolute angle is the parent's angle plus the mirrored local angle.
				// For example, a parent at 0 rad and a local angle of 0.5 with face -1 give -0.5.
				float targetAngle = radianAngleOffset + j.LocalAngleRadians * face;

				Vector2D offsetFromChildCenter = j.OffsetFromChildBoneCenter;
				offsetFromChildCenter.X *= face;
				offsetFromChildCenter.Rotate(-targetAngle);
				
				// The child center sits back from the joint along the child's own rotated offset.
				// For root_body at angle 0 and face 1, with the root at (0,0): joint (0,-2), child
				// offset (20,75), so the body center is (-20,-77).
				Vector3D childBoneCenterPosition = jointPosition - offsetFromChildCenter;
				
				UpdateAnimations(j.ChildBone, childBoneCenterPosition, targetAngle, deltaTime);
			}
		}
		

		/// <summary>
		/// Walks the tree from RootBone; does nothing if it is null.
		/// </summary>
		public void UpdateIK(float deltaTime)
		{
			UpdateIK(RootBone, deltaTime);
		}
		private void UpdateIK(Bone bone, float deltaTime)
		{
			if(bone == null) return;
			

			List<AnimationJoint> childJoints = bone.GetChildJoints();
			for(int i=0, iEnd = childJoints.Count; i<iEnd; i++)
			{
				AnimationJoint j = childJoints[i];
				// The child subtree is handled before this joint's own IK, so deeper joints are
				// processed first (post-order).
				UpdateIK(j.ChildBone, deltaTime);
				
				if(j.IKEnabled)
				{
					j.UpdateIK(deltaTime, face);
				}
			}
		}

		/// <summary>
		/// Advances the fader, eases its value with a cosine curve, and gives the same eased value
		/// to every bone in the list, even ones no longer reachable from RootBone.
		/// </summary>
		public void UpdateFade(float deltaTime)
		{
			boneVisiblityFader.UpdateFade(deltaTime);
			float visibleT = Matf.CosineSmooth(boneVisiblityFader.Value);
			for(int i=0, iEnd = bones.Count; i<iEnd;i++)
			{
				bones[i].Fade = visibleT;
			}
		}

		/// <summary>
		/// Draws the tree from the stored world positions, plus a blue marker on the root. RootBone
		/// is dereferenced here, outside the try block below.
		/// </summary>
		public void DebugRender()
		{
			float worldAngle = degreeBaseAngle + rootAngleOffsetTimeline.CurrentValue;
			Vector3D rootBoneWorldPosition = RootBone.CurrentWorldPos;
        
			DebugRender(RootBone,
				rootBoneWorldPosition,
				Matf.ToRadians(worldAngle));
        
			GraphicsManager.Core.DrawCircle(
				rootBoneWorldPosition, 
				4.0f, 
				ColorF.Blue);
		}
		/// <summary>
		/// Joint positions are rebuilt from each bone's stored CurrentWorldPos with the same mirror
		/// and rotation rules as UpdateAnimations. The passed offset is used as the start of the
		/// first dashed line. Exceptions go to the Handle extension instead of escaping.
		/// </summary>
		private void DebugRender(Bone bone, Vector3D offset, float radianAngleOffset)
		{
			try
			{
				if(bone == null) return;
				
				ColorF jointCenterColor = ColorF.Red;
				float jointCenterRadius = 3.0f;
				
				ColorF boneCenterColor = ColorF.DarkRed;
				float boneCenterRadius = 1.0f;
				float boneAttachmentLineWidth = 1.0f;
				
				
				GraphicsManager.Core.DrawCircle(bone.CurrentWorldPos, boneCenterRadius, boneCenterColor);

				List<AnimationJoint> childJoints = bone.GetChildJoints();
				for(int i=0, iEnd = childJoints.Count; i<iEnd;i++)
				{
					AnimationJoint j = childJoints[i];
					
					float targetAngle = radianAngleOffset + j.LocalAngleRadians * face;
					
					Vector2D parentOffset = j.OffsetFromParentBoneCenter;
					parentOffset.X *= face;
					parentOffset.Rotate(-radianAngleOffset);
					// The multiplier of zero cancels offset, so the joint is placed from the
					// stored bone position alone.
					Vector3D jointPosition = bone.CurrentWorldPos + 0 * offset + parentOffset;
					
					Vector2D childOffset = j.OffsetFromChildBoneCenter;
					childOffset.X *= face;
					childOffset.Rotate(-targetAngle);
					Vector3D childPosition = jointPosition - childOffset;
					
					GraphicsManager.Core.DrawLine3DDashed(offset, jointPosition, boneAttachmentLineWidth, boneCenterColor);
					GraphicsManager.Core.DrawLine3DDashed(jointPosition, childPosition, boneAttachmentLineWidth, boneCenterColor);
					
					GraphicsManager.Core.DrawCircle(jointPosition, jointCenterRadius, jointCenterColor);
					
					// The recursion passes the recomputed child position and angle, which become
					// the next level's line start and rotation.
					DebugRender(j.ChildBone, childPosition, targetAngle);
					
					if(j.IKEnabled)
					{
						j.DebugRenderIK(ColorF.ForestGreen, face);
					}
				}
			}
			catch(Exception e)
			{
				e.Handle();
			}
		}

		/// <summary>
		/// Shared by SetFade, GetFade, FadeSpeed, FadeIn, FadeOut and UpdateFade. It holds the raw
		/// value; the cosine easing is applied only when the value is pushed to bones.
		/// </summary>
		internal ValueFader boneVisiblityFader = new ValueFader();
		/// <summary>
		/// Stores a fader value directly. Bones see it only after the next UpdateFade.
		/// </summary>
		public void SetFade(float fadeValue)
		{
			boneVisiblityFader.SetValue(fadeValue);
		}
		public float GetFade()
		{
			return boneVisiblityFader.Value;
		}

		public float FadeSpeed
		{
			get{return boneVisiblityFader.FadeSpeedMultiplier;}
			set{boneVisiblityFader.FadeSpeedMultiplier = value;}
		}

		public void FadeIn()
		{
			boneVisiblityFader.FadeIn();
		}
		public void FadeOut()
		{
			boneVisiblityFader.FadeOut();
		}
		
		/// <summary>
		/// Adds the same amount to every listed bone's texture depth offset, keeping their relative
		/// order.
		/// </summary>
		public void OffsetBoneZ(float offset)
		{
			for(int i=0, iEnd = bones.Count; i<iEnd;i++)
			{
				Bone bone = bones[i];
				bone.TextureZPositionOffset += offset;
			}
		}

		/// <summary>
		/// Clears the set before copying, so calling with an empty array turns the alternative fade
		/// time off for every joint.
		/// </summary>
		public void SetAlternativeInterpolationSpeedJoints(string[] jointNames)
		{
			alternativeInterpolationSpeedJoints.Clear();
			
			for(int i=0, iEnd = jointNames.Length; i<iEnd;i++)
			{
				alternativeInterpolationSpeedJoints.Add(jointNames[i]);
			}
		}
		
		/// <summary>
		/// Releases bone, root-blender and joint resources. The lists and name maps keep their
		/// entries afterwards.
		/// </summary>
		public void Remove()
		{
			int count = bones.Count;
			for(int i=0;i<count;i++)
			{
				bones[i].Remove();
			}

			rootXOffsetTimeline.FreeTimelines();
			rootYOffsetTimeline.FreeTimelines();
			rootAngleOffsetTimeline.FreeTimelines();
			
			count = joints.Count;
			for(int i=0;i<count;i++)
			{
				joints[i].Free();
			}
		}

		/// <summary>
		/// Uses the default texture prefix passed below.
		/// </summary>
		public static Skeleton CreateBasicCharacterSkeleton()
		{
			return CreateBasicCharacterSkeleton("spacesuit_");
		}
		/// <summary>
		/// Builds a fixed humanoid. bodyRoot holds root_body, which leads to the body bone, and the
		/// two leg chains; the body holds the head and both arm chains. Texture names are the
		/// prefix plus a fixed part suffix, and each joint's angle limits are set here.
		/// </summary>
		public static Skeleton CreateBasicCharacterSkeleton(string textureNamePrefix)
		{
			Skeleton s = new Skeleton();
			
			Vector2D armsOffsetRight = new Vector2D(12, -15);
			Vector2D armsOffsetLeft = new Vector2D(18, -35);
			
			Vector2D legOffsetRight = new Vector2D(-3, 2);
			Vector2D legOffsetLeft = new Vector2D(3, 2);

			
			Bone bone_bodyRoot = new Bone();
			s.AddBone(bone_bodyRoot);
			Bone bone_bodyHolder = new Bone();
			// This is the only bone given a name, so it is the only one GetBone can find in a
			// skeleton built here.
			s.AddBone(bone_bodyHolder, "body");
			Bone bone_head = new Bone();
			s.AddBone(bone_head);
			
			Bone bone_armleftup = new Bone();
			s.AddBone(bone_armleftup);
			Bone bone_armleftdown = new Bone();
			s.AddBone(bone_armleftdown);
			Bone bone_armrightup = new Bone();
			s.AddBone(bone_armrightup);
			Bone bone_armrightdown = new Bone();
			s.AddBone(bone_armrightdown);
			
			Bone bone_legleftup = new Bone();
			s.AddBone(bone_legleftup);
			Bone bone_legleftdown = new Bone();
			s.AddBone(bone_legleftdown);
			Bone bone_legleftboot = new Bone();
			s.AddBone(bone_legleftboot);
			Bone bone_legrightup = new Bone();
			s.AddBone(bone_legrightup);
			Bone bone_legrightdown = new Bone();
			s.AddBone(bone_legrightdown);
			Bone bone_legrightboot = new Bone();
			s.AddBone(bone_legrightboot);


			AnimationJoint joint_head = new AnimationJoint("body_head");
			s.AddJoint(joint_head);
			AnimationJoint joint_rootbody = new AnimationJoint("root_body");
			s.AddJoint(joint_rootbody);
			AnimationJoint joint_bodyarmleftup = new AnimationJoint("body_armleftup");
			s.AddJoint(joint_bodyarmleftup);
			AnimationJoint joint_armleftupdown = new AnimationJoint("armleftup_armleftdown");
			s.AddJoint(joint_armleftupdown);
			AnimationJoint joint_bodyarmrightup = new AnimationJoint("body_armrightup");
			s.AddJoint(joint_bodyarmrightup);
			AnimationJoint joint_armrightupdown = new AnimationJoint("armrightup_armrightdown");
			s.AddJoint(joint_armrightupdown);
			
			AnimationJoint joint_rootleftleg = new AnimationJoint("root_legleftup");
			s.AddJoint(joint_rootleftleg);
			AnimationJoint joint_legleftupdown = new AnimationJoint("legleftup_legleftdown");
			s.AddJoint(joint_legleftupdown);
			AnimationJoint joint_legleftdownboot = new AnimationJoint("legleftdown_legleftboot");
			s.AddJoint(joint_legleftdownboot);
			AnimationJoint joint_rootrightleg = new AnimationJoint("root_legrightup");
			s.AddJoint(joint_rootrightleg);
			AnimationJoint joint_legrightupdown = new AnimationJoint("legrightup_legrightdown");
			s.AddJoint(joint_legrightupdown);
			AnimationJoint joint_legrightdownboot = new AnimationJoint("legrightdown_legrightboot");
			s.AddJoint(joint_legrightdownboot);


			// Offsets are in the bones' unrotated local space. For each joint, the parent offset
			// locates it on the parent bone and the child offset locates it on the child bone; the
			// UpdateAnimations walk uses them in that way.
			joint_head.OffsetFromParentBoneCenter = new Vector2D(30, -47);
			joint_head.OffsetFromChildBoneCenter = new Vector2D(6, 30);
			// A joint is linked in two steps: it is added to the parent's child joints and then
			// given its child bone. The walk needs both links to reach the child.
			bone_bodyHolder.AddChildJoint(joint_head);
			joint_head.ChildBone = bone_head;
			joint_rootbody.OffsetFromParentBoneCenter = new Vector2D(0, -2);
			joint_rootbody.OffsetFromChildBoneCenter = new Vector2D(20, 75);
			bone_bodyRoot.AddChildJoint(joint_rootbody);
			joint_rootbody.ChildBone = bone_bodyHolder;
			
			joint_bodyarmleftup.OffsetFromParentBoneCenter = armsOffsetRight;
			joint_bodyarmleftup.OffsetFromChildBoneCenter = new Vector2D(0, -30);
			bone_bodyHolder.AddChildJoint(joint_bodyarmleftup);
			joint_bodyarmleftup.ChildBone = bone_armleftup;
			joint_armleftupdown.OffsetFromParentBoneCenter = new Vector2D(0, 30);
			joint_armleftupdown.OffsetFromChildBoneCenter = new Vector2D(0, -35);
			bone_armleftup.AddChildJoint(joint_armleftupdown);
			joint_armleftupdown.ChildBone = bone_armleftdown;
			
			joint_bodyarmrightup.OffsetFromParentBoneCenter = armsOffsetLeft;
			joint_bodyarmrightup.OffsetFromChildBoneCenter = new Vector2D(8, -30);
			bone_bodyHolder.AddChildJoint(joint_bodyarmrightup);
			joint_bodyarmrightup.ChildBone = bone_armrightup;
			joint_armrightupdown.OffsetFromParentBoneCenter = new Vector2D(0, 30);
			joint_armrightupdown.OffsetFromChildBoneCenter = new Vector2D(0, -35);
			bone_armrightup.AddChildJoint(joint_armrightupdown);
			joint_armrightupdown.ChildBone = bone_armrightdown;
			
			
			joint_rootleftleg.OffsetFromParentBoneCenter = legOffsetLeft;
			joint_rootleftleg.OffsetFromChildBoneCenter = new Vector2D(0, -25);
			bone_bodyRoot.AddChildJoint(joint_rootleftleg);
			joint_rootleftleg.ChildBone = bone_legleftup;
			joint_legleftupdown.OffsetFromParentBoneCenter = new Vector2D(0, 30);
			joint_legleftupdown.OffsetFromChildBoneCenter = new Vector2D(0, -20);
			bone_legleftup.AddChildJoint(joint_legleftupdown);
			joint_legleftupdown.ChildBone = bone_legleftdown;
			joint_legleftdownboot.OffsetFromParentBoneCenter = new Vector2D(-15, 24);
			joint_legleftdownboot.OffsetFromChildBoneCenter = new Vector2D(-27, -15);
			bone_legleftdown.AddChildJoint(joint_legleftdownboot);
			joint_legleftdownboot.ChildBone = bone_legleftboot;
			
			joint_rootrightleg.OffsetFromParentBoneCenter = legOffsetRight;
			joint_rootrightleg.OffsetFromChildBoneCenter = new Vector2D(0, -25);
			bone_bodyRoot.AddChildJoint(joint_rootrightleg);
			joint_rootrightleg.ChildBone = bone_legrightup;
			joint_legrightupdown.OffsetFromParentBoneCenter = new Vector2D(0, 30);
			joint_legrightupdown.OffsetFromChildBoneCenter = new Vector2D(0, -20);
			bone_legrightup.AddChildJoint(joint_legrightupdown);
			joint_legrightupdown.ChildBone = bone_legrightdown;
			joint_legrightdownboot.OffsetFromParentBoneCenter = new Vector2D(-15, 24);
			joint_legrightdownboot.OffsetFromChildBoneCenter = new Vector2D(-27, -15);
			bone_legrightdown.AddChildJoint(joint_legrightdownboot);
			joint_legrightdownboot.ChildBone = bone_legrightboot;
			
			
			
			
			joint_head.MinAngle = -55;
			joint_head.MaxAngle = 45;
			
			joint_rootbody.MinAngle = -175;
			joint_rootbody.MaxAngle = 35;

			joint_bodyarmleftup.MinAngle = -60;
			joint_bodyarmleftup.MaxAngle = 180;

			joint_armleftupdown.MinAngle = 0;
			joint_armleftupdown.MaxAngle = 130;

			joint_bodyarmrightup.MinAngle = -60;
			joint_bodyarmrightup.MaxAngle = 180;

			joint_armrightupdown.MinAngle = 0;
			joint_armrightupdown.MaxAngle = 130;
			
			joint_rootleftleg.MinAngle = -65;
			joint_rootleftleg.MaxAngle = 140;
			
			joint_legleftupdown.MinAngle = -120;
			joint_legleftupdown.MaxAngle = 20;
			
			joint_legleftdownboot.MinAngle = -45;
			joint_legleftdownboot.MaxAngle = 25;
			
			joint_rootrightleg.MinAngle = -65;
			joint_rootrightleg.MaxAngle = 140;
			
			joint_legrightupdown.MinAngle = -120;
			joint_legrightupdown.MaxAngle = 20;
			
			joint_legrightdownboot.MinAngle = -45;
			joint_legrightdownboot.MaxAngle = 25;
			
			
			
			// Every texture starts at one third of its size; some parts scale it further. For
			// example, the head's 0.9 gives 0.3 on both axes.
			Vector2D textureScale = new Vector2D(1f/3f, 1f/3f);
			
			// Deserialization fills BindTexture's float from the TextureZPositionOffset field.
			// Here the left limbs get positive values and the right limbs negative ones, with the
			// body at 0.6.
			bone_bodyHolder.BindTexture(GraphicsManager.GetShaderTexture(textureNamePrefix + "body"), 0.6f, new Vector2D(textureScale.X * 0.93f, textureScale.Y));
			
			bone_head.BindTexture(GraphicsManager.GetShaderTexture(textureNamePrefix + "head"), 1.0f, textureScale * 0.9f);
			bone_armleftdown.BindTexture(GraphicsManager.GetShaderTexture(textureNamePrefix + "armleft_down"), 2.4f, textureScale);
			bone_armleftup.BindTexture(GraphicsManager.GetShaderTexture(textureNamePrefix + "armleft_up"), 2.6f, textureScale);
			bone_armrightdown.BindTexture(GraphicsManager.GetShaderTexture(textureNamePrefix + "armright_down"), -1.5f, textureScale);
			bone_armrightup.BindTexture(GraphicsManager.GetShaderTexture(textureNamePrefix + "armright_up"), -1.2f, textureScale);
			
			IShaderTexture shaderTextureLegUp = GraphicsManager.GetShaderTexture(textureNamePrefix + "leg_up");
			IShaderTexture shaderTextureLegDown = GraphicsManager.GetShaderTexture(textureNamePrefix + "leg_down");
			IShaderTexture shaderTextureLegBoot = GraphicsManager.GetShaderTexture(textureNamePrefix + "leg_boot");
			bone_legleftup.BindTexture(shaderTextureLegUp, 1.2f, new Vector2D(textureScale.X * 0.95f, textureScale.Y));
			bone_legleftdown.BindTexture(shaderTextureLegDown, 0.9f, new Vector2D(textureScale.X * 0.85f, textureScale.Y));
			bone_legleftboot.BindTexture(shaderTextureLegBoot, 0.6f, textureScale);
			bone_legrightup.BindTexture(shaderTextureLegUp, -0.3f, new Vector2D(textureScale.X * 0.95f, textureScale.Y));
			bone_legrightdown.BindTexture(shaderTextureLegDown, -0.6f, new Vector2D(textureScale.X * 0.85f, textureScale.Y));
			bone_legrightboot.BindTexture(shaderTextureLegBoot, -0.9f, textureScale);
			
			

			float marginSize = 0.1f;
			
			float headW = 45, headH = 45;
			float bodyW = 30, bodyH = 150;
			float armUpW = 25, armUpH = 85;
			float armDownW = 22, armDownH = 90;
			float legUpW = 40, legUpH = 70;
			float legDownW = 40, legDownH = 80;
			float legBootW2 = 40, legBootH2 = 45;
			
			// Each bone gets a width and height, plus the shared margin; the body bone gets half
			// that margin.
			bone_head.BindPhysicsBody(headW, headH, marginSize);
			bone_bodyHolder.BindPhysicsBody(bodyW, bodyH, marginSize * 0.5f);
			bone_armleftup.BindPhysicsBody(armUpW, armUpH, marginSize);
			bone_armleftdown.BindPhysicsBody(armDownW, armDownH, marginSize);
			
			bone_armrightup.BindPhysicsBody(armUpW, armUpH, marginSize);
			bone_armrightdown.BindPhysicsBody(armDownW, armDownH, marginSize);
			
			bone_legleftup.BindPhysicsBody(legUpW, legUpH, marginSize);
			bone_legleftdown.BindPhysicsBody(legDownW, legDownH, marginSize);
			bone_legleftboot.BindPhysicsBody(legBootW2, legBootH2, marginSize);
			
			bone_legrightup.BindPhysicsBody(legUpW, legUpH, marginSize);
			bone_legrightdown.BindPhysicsBody(legDownW, legDownH, marginSize);
			bone_legrightboot.BindPhysicsBody(legBootW2, legBootH2, marginSize);
			
			// End offsets and IK lengths are set on the arm and leg chains, and IK is switched on
			// only at the top joints of the arms and legs. UpdateIK acts only on joints whose
			// IKEnabled is true.
			float armDownEndOffset = 53;
			bone_armleftdown.EndOffsetFromCenter = new Vector2D(0, armDownEndOffset - 5);
			bone_armrightdown.EndOffsetFromCenter = new Vector2D(0, armDownEndOffset);
			bone_armleftup.IKLength = 65;
			bone_armleftdown.IKLength = armDownH-3;
			bone_armrightup.IKLength = 55;
			bone_armrightdown.IKLength = armDownH-5;
			joint_bodyarmleftup.IKEnabled = true;
			joint_bodyarmrightup.IKEnabled = true;
			
			
			float legBootOffset = 35;
			bone_legleftdown.EndOffsetFromCenter = new Vector2D(0, legBootOffset);
			bone_legrightdown.EndOffsetFromCenter = new Vector2D(0, legBootOffset);
			float legUpIKLength = 64;
			float legDownIKLength = legDownH+7;
			bone_legleftup.IKLength = legUpIKLength;
			bone_legleftdown.IKLength = legDownIKLength;
			bone_legrightup.IKLength = legUpIKLength;
			bone_legrightdown.IKLength = legDownIKLength;
			
			joint_rootleftleg.IKEnabled = true;
			joint_rootrightleg.IKEnabled = true;
			
			// Both hip joints get a multiplier of -1, while the arm joints keep their default.
			joint_rootleftleg.IKFaceMultiplier = -1;
			joint_rootrightleg.IKFaceMultiplier = -1;
			
			// The root bone is set last. The body bone, not the root, is flagged as the physics
			// root.
			s.RootBone = bone_bodyRoot;
			bone_bodyHolder.IsPhysicsRoot = true;
			
			return s;
		}
		
		/// <summary>
		/// Shared instance used only to reach the instance method DeSerialize; it is not changed by
		/// loading.
		/// </summary>
		public static Skeleton serializationSkeleton = new Skeleton();
		/// <summary>
		/// Returns null and writes a warning to the log when reading or parsing throws. Callers
		/// must check for null.
		/// </summary>
		public static Skeleton LoadSkeleton(string fullFilename)
		{
			Skeleton s = null;
			try
			{
				s = (Skeleton)Skeleton.serializationSkeleton.DeSerialize(FileHandling.GetTextFileContent(fullFilename));
			}
			catch(Exception e)
			{
				Log.Write("Error loading skeleton from " + fullFilename + ".", e, DebugLevel.Warning);
			}
			return s;
		}

		/// <summary>
		/// Serializes first, so a serialization failure leaves any existing file untouched. Any
		/// exception is logged as a warning and not rethrown.
		/// </summary>
		public void SaveToFile(string fullFilename)
		{
			try
			{
				string content = this.Serialize();
				
				// Any existing file is deleted before the new content is written.
				if(System.IO.File.Exists(fullFilename)) System.IO.File.Delete(fullFilename);
				
				FileHandling.SaveTextFileContent(fullFilename, content);
			}
			catch(Exception e)
			{
				Log.Write("Error saving skeleton to " + fullFilename + ".", e, DebugLevel.Warning);
			}
		}

		/// <summary>
		/// Writes only the tree reachable from RootBone; bones and joints in the lists but outside
		/// that tree are not saved.
		/// </summary>
		public string Serialize()
		{
			string result = "";
			string propertySeperator = "|";
			
			result += GetBoneString(RootBone, propertySeperator);
			
			return result;
		}
		
		/// <summary>
		/// Joint record: a false marker, the name, the parent and child offsets (each as "X Y" in
		/// one field), the minimum and maximum angles, then the child bone's record inside braces.
		/// The name and the other fields must not contain '|', '{' or '}', because the parser
		/// splits on them.
		/// </summary>
		private string GetJointString(AnimationJoint joint, string propertySeperator)
		{
			string result = "";
			result += ValueTypeStringConverter.ToStringInvariant(false);
			result += propertySeperator;
			result += joint.Name;
			result += propertySeperator;
			result += ValueTypeStringConverter.ToStringInvariant(joint.OffsetFromParentBoneCenter.X) + " " + ValueTypeStringConverter.ToStringInvariant(joint.OffsetFromParentBoneCenter.Y);
			result += propertySeperator;
			result += ValueTypeStringConverter.ToStringInvariant(joint.OffsetFromChildBoneCenter.X) + " " + ValueTypeStringConverter.ToStringInvariant(joint.OffsetFromChildBoneCenter.Y);
			result += propertySeperator;
			result += ValueTypeStringConverter.ToStringInvariant(joint.MinAngle);
			result += propertySeperator;
			result += ValueTypeStringConverter.ToStringInvariant(joint.MaxAngle);
			result += propertySeperator;
			result += "{";
			result += GetBoneString(joint.ChildBone, propertySeperator);
			result += "}";
			return result;
		}
		/// <summary>
		/// Bone record: a true marker, the name, then the texture fields, the physics fields and
		/// the root flag, each followed by '|', then its joint records inside braces. Because the
		/// last field also ends in '|', splitting on '|' leaves an empty final entry that the
		/// reader never indexes.
		/// </summary>
		private string GetBoneString(Bone bone, string propertySeperator)
		{
			string result = "";
			result += ValueTypeStringConverter.ToStringInvariant(true);
			result += propertySeperator;
			
			bool hasName = false;
			// The name comes from the bonesByName entry that points to this exact object, not from
			// bone.Name. A bone never registered there is written as unnamed.
			foreach(var kv in bonesByName)
			{
				if(object.ReferenceEquals(bone, kv.Value))
				{
					result += kv.Key;
					hasName = true;
					break;
				}
			}
			if(!hasName) result += " ";//empty name must not be null, as expected by deserialization below; MUST be a handled string, since we serialize with | and empty strings make our serialization strings fail.
			
			result += propertySeperator;
			
			// With no texture, or an empty texture name, a single space stands in for the name and
			// the depth, scale and angle fields are left out. GetSerializationNode follows this
			// same optional layout.
			if(bone.Texture == null || string.IsNullOrEmpty(bone.Texture.Texture.Name))
			{
				result += " ";//no texture name
				result += propertySeperator;
			}
			else
			{
				result += bone.Texture.Texture.Name;
				result += propertySeperator;
				result += ValueTypeStringConverter.ToStringInvariant(bone.TextureZPositionOffset);
				result += propertySeperator;
				result += ValueTypeStringConverter.ToStringInvariant(bone.TextureScale.X);
				result += propertySeperator;
				result += ValueTypeStringConverter.ToStringInvariant(bone.TextureScale.Y);
				result += propertySeperator;
				result += ValueTypeStringConverter.ToStringInvariant(bone.TextureAngleOffset);
				result += propertySeperator;
			}
			
			result += ValueTypeStringConverter.ToStringInvariant(bone.IsPhysicsRoot);
			result += propertySeperator;
			result += ValueTypeStringConverter.ToStringInvariant(bone.PhysicsBodyEnabled);
			result += propertySeperator;
			// When physics is enabled, the shape flag, width, height and density follow, whatever
			// the shape.
			if(bone.PhysicsBodyEnabled)
			{
				result += ValueTypeStringConverter.ToStringInvariant(bone.PhysicsShapeIsRectangle);
				result += propertySeperator;
				result += ValueTypeStringConverter.ToStringInvariant(bone.PhysicsW);
				result += propertySeperator;
				result += ValueTypeStringConverter.ToStringInvariant(bone.PhysicsH);
				result += propertySeperator;
				result += ValueTypeStringConverter.ToStringInvariant(bone.PhysicsDensity);
				result += propertySeperator;
			}
			
			// Because writing starts at RootBone, the outermost record is the one flagged as root.
			result += ValueTypeStringConverter.ToStringInvariant(object.ReferenceEquals(RootBone, bone));
			result += propertySeperator;
			

			result += "{";

			List<AnimationJoint> childJoints = bone.GetChildJoints();
			for(int i=0, iEnd = childJoints.Count; i<iEnd;i++)
			{
				AnimationJoint j = childJoints[i];
				result += GetJointString(j, propertySeperator);
			}
			
			result += "}";
			
			return result;
		}

		/// <summary>
		/// Parses records with a stack. '{' makes the last parsed node current, and '}' ends the
		/// current node and returns to its parent. For example, in "bone A {joint J {bone B {}}}",
		/// J is attached to A and B to J, and the final '}' leaves root set to A.
		/// </summary>
		public object DeSerialize(string s)
		{
			Stack<TE.SkeletonSerializationNode> stack = new Stack<SkeletonSerializationNode>();
			
			Skeleton resultSkeleton = new Skeleton();
			
			SkeletonSerializationNode root = new SkeletonSerializationNode();
			
			SkeletonSerializationNode current = null;
			
			SkeletonSerializationNode node = new SkeletonSerializationNode();
			
			stack.Push(root);
			
			for(int i = 0; i < s.Length; i++) // Loop through List with for
			{
				char c = s[i];
				if(c == '{')
				{
					// The previous current node is saved. At the top level this is null, so the
					// outermost record is not attached to any parent.
					stack.Push(current);
					current = node;
				}
				else if(c == '}')
				{
					// The node being closed becomes root. After the last closing brace, that is
					// the outermost bone.
					node = current;
					root = current;
					current = stack.Pop();
				}
				else
				{
					// GetNode moves i to just before the next brace, so the loop's i++ lands on
					// that brace.
					node = GetNode(s, ref i);
					if(current != null)
					{
						current.Children.Add(node);
						
						// A bone is always the child of a joint record and a joint the child of a
						// bone record, so links are set on the matching side.
						if(node.IsBone)
						{
							current.Joint.ChildBone = node.Bone;
							node.Bone.ParentJoint = current.Joint;
						}
						else
						{
							current.Bone.AddChildJoint(node.Joint);
							node.Joint.ParentBone = current.Bone;
						}
					}
				}
			}
			
			// The links already exist; this pass only registers every bone and joint with the new
			// skeleton, sets its root and applies saved names.
			TreeAddBone(resultSkeleton, root);
			return resultSkeleton;
		}
		/// <summary>
		/// Recursive registration: the bone first, then each child joint, which recurses into its
		/// own child bone.
		/// </summary>
		private static void TreeAddBone(Skeleton skeleton, SkeletonSerializationNode bone)
		{
			if(bone.IsRoot)
			{
				skeleton.RootBone = bone.Bone;
			}
			
			if(bone.IsNamed)
			{
				skeleton.AddBone(bone.Bone, bone.Name);
			}
			else
			{
				skeleton.AddBone(bone.Bone);
			}
			
			foreach(SkeletonSerializationNode joint in bone.Children)
			{
				TreeAddJoint(skeleton, joint);
			}
		}
		private static void TreeAddJoint(Skeleton skeleton, SkeletonSerializationNode joint)
		{
			skeleton.AddJoint(joint.Joint);
			
			foreach(SkeletonSerializationNode bone in joint.Children)
			{
				TreeAddBone(skeleton, bone);
			}
		}

		/// <summary>
		/// Takes the text from i up to the next brace as one record and splits it on '|'. If no
		/// brace follows, it returns an empty node and leaves i unchanged.
		/// </summary>
		private SkeletonSerializationNode GetNode(string s, ref int i)
		{
			SkeletonSerializationNode r = new SkeletonSerializationNode();
			
			
			for(int j = i; j < s.Length; j++) // Loop through List with for
			{
				char c = s[j];
				if(c == '{' || c == '}')
				{
					s.Substring(i, j-i);
					
					string[] nodeStrings = s.Substring(i, j-i).Split('|');
					r = GetSerializationNode(nodeStrings);
					
					i = j-1;
					break;
				}
			}
			
			return r;
		}
		
		/// <summary>
		/// Reads fields in the order that GetJointString and GetBoneString write them. The first
		/// field, the bone marker, decides which layout follows.
		/// </summary>
		private SkeletonSerializationNode GetSerializationNode(string[] nodeStrings)
		{
			SkeletonSerializationNode r = new SkeletonSerializationNode();
			
			int stringIndexCounter = 0;
			
			bool isJoint = !ValueTypeStringConverter.Bool(nodeStrings[stringIndexCounter++]);
			if(isJoint)
			{
				AnimationJoint j = new AnimationJoint(nodeStrings[stringIndexCounter++]);
				
				// Each offset is one field holding X and Y separated by a space.
				string[] offsetInformation = nodeStrings[stringIndexCounter++].Split(' ');
				j.OffsetFromParentBoneCenter = new Vector2D(
					ValueTypeStringConverter.Float(offsetInformation[0]), 
					ValueTypeStringConverter.Float(offsetInformation[1]));
				
				offsetInformation = nodeStrings[stringIndexCounter++].Split(' ');
				j.OffsetFromChildBoneCenter = new Vector2D(
					ValueTypeStringConverter.Float(offsetInformation[0]), 
					ValueTypeStringConverter.Float(offsetInformation[1]));

				j.MinAngle = ValueTypeStringConverter.Float(nodeStrings[stringIndexCounter++]);
				j.MaxAngle = ValueTypeStringConverter.Float(nodeStrings[stringIndexCounter++]);
				
				r.IsBone = false;
				r.Joint = j;
			}
			else
			{
				Bone b = new Bone();
				
				
				// The name stays on the node; TreeAddBone applies it later through the named
				// AddBone.
				string name = nodeStrings[stringIndexCounter++];
				if(!name.Equals(" ")) // empty name was serialized as space.
				{
					r.IsNamed = true;
					r.Name = name;
				}
				
				string textureName = nodeStrings[stringIndexCounter++];
				if(!textureName.Equals(" ")) // no texture name was serialized as space
				{
					b.BindTexture(
						GraphicsManager.GetShaderTexture(textureName), 
						ValueTypeStringConverter.Float(nodeStrings[stringIndexCounter++]), 
						new Vector2D(
							ValueTypeStringConverter.Float(nodeStrings[stringIndexCounter++]), 
							ValueTypeStringConverter.Float(nodeStrings[stringIndexCounter++])));
					b.TextureAngleOffset = ValueTypeStringConverter.Float(nodeStrings[stringIndexCounter++]);
				}

				b.IsPhysicsRoot = ValueTypeStringConverter.Bool(nodeStrings[stringIndexCounter++]);
				bool hasPhysics = ValueTypeStringConverter.Bool(nodeStrings[stringIndexCounter++]);
				// The optional physics block is read only if its saved flag is true, mirroring the
				// writer.
				if(hasPhysics)
				{
					bool isRectangle = ValueTypeStringConverter.Bool(nodeStrings[stringIndexCounter++]);
					if(isRectangle)
					{
						b.BindPhysicsBody(
							ValueTypeStringConverter.Float(nodeStrings[stringIndexCounter++]),
							ValueTypeStringConverter.Float(nodeStrings[stringIndexCounter++]),
							ValueTypeStringConverter.Float(nodeStrings[stringIndexCounter++]));
					}
					else
					{
						// For a non-rectangle shape, this reads the width at index k and the
						// density at k+2, skipping the height at k+1. The increment below then
						// leaves the counter at k+3, past all three fields.
						b.BindPhysicsBody(
							ValueTypeStringConverter.Float(nodeStrings[stringIndexCounter++]),
							ValueTypeStringConverter.Float(nodeStrings[++stringIndexCounter]));
						stringIndexCounter++;
					}
				}
				
				// Marks the node, and TreeAddBone later makes its bone the skeleton's RootBone.
				r.IsRoot = ValueTypeStringConverter.Bool(nodeStrings[stringIndexCounter++]);
				
				r.IsBone = true;
				r.Bone = b;
			}
			
			return r;
		}
	}
}
