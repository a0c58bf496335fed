/*
 * Computes this joint's local angle each frame and, while IK is on, positions the bones below it
 * from a solved two-segment chain. AdvanceAnimation turns blended timeline values into an angle in
 * degrees and radians, setting the IKEnabled property to true builds the two IKBone records from
 * bone offsets, and UpdateIK reuses those records every frame. UpdateIK reads the bones' pre-IK
 * world positions and angles, picks and smooths a reach distance using physics queries, and writes
 * CurrentWorldPos and CurrentWorldAngle back onto the child bone, the lower bone and the next bone
 * down. DebugRenderIK rebuilds the chain to draw the most recent target.
 */
using System;
using System.ComponentModel;
using AdvanceMath;
using System.Collections.Generic;

namespace TE {
	public class AnimationJoint
	{
		internal Skeleton owningSkeleton;
		internal Bone ParentBone;
		
		private Bone childBone;
		private byte lastChangedTimeline;
		
		internal Vector3D worldPosition;
        [Browsable(false)]
        public Vector3D WorldPosition { get { return worldPosition; } }
		public string Name;
		public string NameForEditor {
			get { return Name; }
			set {
                // Passes the previous name so the owning skeleton sees both the old and new names;
                // the constructor sets the name while owningSkeleton is still null, so no
                // notification happens then.
                string old = Name; 
                Name = value;
                if (owningSkeleton != null) owningSkeleton.OnJointRenamed(this, old);
			}
		}
		
		private TimelineBlender timeLines;
		private float localAngleDegrees;
        [Browsable(false)]
        public float LocalAngleDegrees { get { return localAngleDegrees; } }
		private float localAngleRadians;
        [Browsable(false)]
        public float LocalAngleRadians { get { return localAngleRadians; } }
		
		/// <summary>
		/// Blended with the timeline value by ForcedAngleInterpolation, where 0 keeps the timeline
		/// and 1 uses this value; timeline 30 and forced 90 at 0.5 give 60.
		/// </summary>
		public float ForcedAngle = 0;
		private AverageAngleCounter lowPassFilter;
		
        [Browsable(false)]
        public float ForcedAngleInterpolation { get; set; }
        /// <summary>
        /// Added after clamping, so it can push the angle past MinAngle or MaxAngle.
        /// </summary>
        public float AddedAngle = 0;

		public float MaxAngle = 90.0f;
        public float MaxAngleForEditor { get { return MaxAngle; } set { MaxAngle = value; } }
        public float MinAngle = -90.0f;
        public float MinAngleForEditor { get { return MinAngle; } set { MinAngle = value; } }

        public Vector2D OffsetFromParentBoneCenter;
        public Vector2D OffsetFromParentBoneCenterForEditor { get { return OffsetFromParentBoneCenter; } set { OffsetFromParentBoneCenter = value; } }
        public Vector2D OffsetFromChildBoneCenter;
        public Vector2D OffsetFromChildBoneCenterForEditor { get { return OffsetFromChildBoneCenter; } set { OffsetFromChildBoneCenter = value; } }

        [Browsable(false)]
		public Bone ChildBone {
			get { return childBone; } 
			// The back-link is only set for a non-null bone; assigning null does not clear the old
			// bone's ParentJoint.
			set { childBone = value; if (value != null) value.ParentJoint = this; }
		}

		private Vector2D ikTarget;

        /// <summary>
        /// Smoothed reach distance that carries over between UpdateIK calls; it starts at 38 and
        /// moves toward the measured distance each frame.
        /// </summary>
        private float ikRayLength;
        public int IKFaceMultiplier;
        [Browsable(false)]
        public float IKTargetChangeSpeedContract {get; set; }
        [Browsable(false)]
        public float IKTargetChangeSpeedExpand { get; set; }
        [Browsable(false)]
        public float IKCollisionNormalAngleAdaptationAmount { get; set; }

        [Browsable(false)]
        public float AnimationIKTargetVsCustomIKTargetInterpolation { get; set; }

        [Browsable(false)]
		public Vector2D CustomIKTarget { get; set; }

        [Browsable(false)]
        public IPhysicsBody ExcludedIKCollisionBody { get; set; }

		private IKBone upperIKBone;
		private IKBone lowerIKBone;
		private bool ikEnabled;

        [Browsable(false)]
		public bool LowPassEnabled {
			get { return lowPassEnabled; }
			set {
				// Every switch to true creates a fresh filter, discarding earlier smoothing
				// history; AdvanceAnimation only reads the filter while the flag is set, so it is
				// never used before creation.
				if(value)
					lowPassFilter = new AverageAngleCounter(16, 0);
				lowPassEnabled = value;
			}
		}
        [Browsable(false)]
		public bool IKEnabled {
			get { return ikEnabled; }
			set {
				ikEnabled = value;
				// Requires childBone to be set and to have at least one child joint, otherwise
				// indexing [0] throws. Upper length spans from this joint's point on the child
				// bone to the next joint's point, and lower length spans from that joint's point
				// on the lower bone to the limb end.
				if(ikEnabled){
					Vector2D startPos = worldPosition.ToVector2D();
					AnimationJoint lower = this.childBone.GetChildJoints()[0];
					Bone lowerBone = lower.childBone;
                    List<AnimationJoint> lowJoints = lowerBone.GetChildJoints();
					float upperDist = (-OffsetFromChildBoneCenter + lower.OffsetFromParentBoneCenter).Magnitude;
					this.upperIKBone = new IKBone(startPos, upperDist, childBone.worldAngleBeforeIK);

                    Vector2D endOffsetFromCenter = lowJoints.Count > 0 ? lowJoints[0].OffsetFromParentBoneCenter + lowerBone.EndOffsetFromCenter
                                                                       : lowerBone.EndOffsetFromCenter;

					float lowerDist = (-lower.OffsetFromChildBoneCenter + endOffsetFromCenter).Magnitude;
					this.lowerIKBone = new IKBone(startPos, lowerDist, lowerBone.worldAngleBeforeIK);
				}
				else{
					this.upperIKBone = null;
					this.lowerIKBone = null;
				}
			}
		}
        [Browsable(false)]
        public AnimationInterpolation Interpolation { set { timeLines.Interpolation = value; } }

		public AnimationJoint(string name)
		{
			this.NameForEditor = name;
			this.timeLines = new TimelineBlender();
            IKFaceMultiplier = 1;
            IKTargetChangeSpeedContract = 35;
            IKTargetChangeSpeedExpand = 35;
            ikRayLength = 38;
		}

        private bool lowPassEnabled;

        /// <summary>
        /// Steps run in a fixed order: advance timelines, blend with ForcedAngle, clamp, add
        /// AddedAngle, filter, then convert. With limits -90..90, a timeline value of 120,
        /// interpolation 0 and AddedAngle 10, the result is 90 + 10 = 100.
        /// </summary>
        public void AdvanceAnimation(float deltaTime) {
            timeLines.AdvanceAnimations(deltaTime);
            float val = timeLines.CurrentValue;
            localAngleDegrees = Matf.ClampToRange(TimelineInterpolate(val, ForcedAngle, ForcedAngleInterpolation),
                MinAngle,
                MaxAngle);
            localAngleDegrees += AddedAngle;
            if (lowPassEnabled)
            {
                lowPassFilter.AddValue(localAngleDegrees, deltaTime);
                localAngleDegrees = lowPassFilter.Value;
            }

            localAngleRadians = Matf.ToRadians(localAngleDegrees);
		}

		/// <summary>
		/// Needs IKEnabled set to true first, because the IKBone records it updates are null
		/// otherwise. face multiplies X offsets, so -1 mirrors the limb horizontally.
		/// </summary>
		public void UpdateIK(float deltaTime, int face){
			Vector2D start = worldPosition.ToVector2D();

			AnimationJoint lower = this.childBone.GetChildJoints()[0];
			Bone lowerBone = lower.childBone;
            List<AnimationJoint> lowJoints = lowerBone.GetChildJoints();
			
			Vector2D offsetTargetPos;
			// The animated target is the limb end from the lower bone's pre-IK pose, reached
			// through the next joint when there is one, with offsets scaled by 0.999 to sit just
			// short of it.
			if(lowJoints.Count > 0)
			{
                Vector2D angle0Offset = lowJoints[0].OffsetFromParentBoneCenter * 0.999f;
                angle0Offset.X *= face;
                angle0Offset.Rotate(-Matf.ToRadians(lowerBone.worldAngleBeforeIK));

                Vector2D endOffsetFromCenter = lowerBone.EndOffsetFromCenter * 0.999f;
                endOffsetFromCenter.X *= face;
                endOffsetFromCenter.Rotate(-Matf.ToRadians(lowerBone.worldAngleBeforeIK));

                offsetTargetPos = lowerBone.worldPosBeforeIK
                                       + angle0Offset
                                       + endOffsetFromCenter;
			}
			else
			{
                offsetTargetPos = lowerBone.worldPosBeforeIK
                       + (lowerBone.EndOffsetFromCenter * 0.999f).Rotated(-Matf.ToRadians(lowerBone.worldAngleBeforeIK));
			}

			
			// At 0 the target stays on the animated pose and at 1 it becomes CustomIKTarget.
			offsetTargetPos = Matf.LinearInterpolate(offsetTargetPos, CustomIKTarget, AnimationIKTargetVsCustomIKTargetInterpolation);
			Vector2D targetVector = offsetTargetPos - start;
			float fullLength;
			
			float magnitude = targetVector.Magnitude;

            // With a further joint, the cap equals the target distance, so it never shortens the
            // vector; otherwise the cap is the sum of both bones' IKLength.
            if (lowJoints.Count > 0)
                fullLength = magnitude;
            else
				fullLength = this.childBone.IKLength + lowerBone.IKLength;
			fullLength *= 0.999f;
			
			Vector2D hitPoint, normal;
            float normalAngle = 0;
			
			var physCase = PhysicsCollisionGroup.Walls | PhysicsCollisionGroup.DynamicBodies;
            // A ray from the joint to the target against walls and dynamic bodies decides the
            // reach. A hit shortens the reach to the hit distance with a floor of 38, so a hit at
            // 20 gives 38. A start point already inside a body also gives 38, and a clear path
            // gives the full target distance.
            IPhysicsBody colHit = PhysicsManager.Core.CheckForRayCollisions(start, offsetTargetPos, physCase,
				null, out hitPoint, out normal);
			float normalNewTargetVectorSize = 38;
			if (colHit != null && colHit != ExcludedIKCollisionBody)
			{				
				Vector2D pos = hitPoint - start;
				magnitude = pos.Magnitude;
				magnitude = Math.Max(magnitude, normalNewTargetVectorSize);

                normalAngle = IKCollisionNormalAngleAdaptationAmount;
			}
			else if (PhysicsManager.Core.CheckForCollisions(start, physCase) != null)
			{
				magnitude = normalNewTargetVectorSize;
			}
			else
			{
                Vector2D pos = offsetTargetPos - start;
				magnitude = pos.Magnitude;
			}

			// This way changing target vector length is smoothened. Looks more natural.
            if (ikRayLength > magnitude) {
                ikRayLength -= (ikRayLength - magnitude) * IKTargetChangeSpeedContract * deltaTime;
                ikRayLength = Math.Max(magnitude, ikRayLength);
            }
			else if (ikRayLength < magnitude) {
                ikRayLength += (magnitude - ikRayLength) * IKTargetChangeSpeedExpand * deltaTime;
                ikRayLength = Math.Min(magnitude, ikRayLength);
            }
            // if magnitude < ik then we need to decrease the magnitude to be magnitude
            // save magnitude and get the ratio
            float ratio = ikRayLength / targetVector.Magnitude;
			targetVector *= ratio;

			targetVector.Magnitude = Math.Min(targetVector.Magnitude, fullLength);
			ikTarget = start + targetVector;
            
            // Both records restart at the joint each frame with the bones' pre-IK angles, so the
            // solve never builds on the previous frame's result.
            upperIKBone.startPosition = start;
			upperIKBone.radianAngle = this.childBone.worldAngleBeforeIK;
			lowerIKBone.startPosition = start;
			lowerIKBone.radianAngle = lowerBone.worldAngleBeforeIK;

			// Passes face times IKFaceMultiplier, so a multiplier of -1 flips whatever that
			// argument selects in the solver.
			IKSolver.Solve(upperIKBone, lowerIKBone, ikTarget, face*IKFaceMultiplier);

			// Places the child bone so its joint point lands on this joint. The solved angle less
			// a quarter turn turns the offsets (a bone points along its +Y); negated, it gives the
			// bone angle, which turns counter-clockwise on screen, stored in degrees.
			Vector2D parentOffset = -OffsetFromChildBoneCenter;
			parentOffset.X *= face;
			parentOffset.Rotate(upperIKBone.WorldRadianAngle - Matf.PiOver2);
			childBone.CurrentWorldPos = worldPosition + parentOffset;
			childBone.CurrentWorldAngle = -Matf.ToDegrees(upperIKBone.WorldRadianAngle - Matf.PiOver2);

			// The upper segment's end, shifted by this joint's world X and Y, gives the point
			// where the lower bone attaches.
			Vector2D newAngle0Pos = upperIKBone.endPosition;
			newAngle0Pos.X += worldPosition.X;
			newAngle0Pos.Y += worldPosition.Y;
			parentOffset = -lower.OffsetFromChildBoneCenter.Rotated(lowerIKBone.WorldRadianAngle - Matf.PiOver2);

            normalAngle = 0;
            // Depth comes from the bone's ZPosition minus its TextureZPositionOffset, since the 2D
            // result carries no depth.
            lowerBone.CurrentWorldPos = (newAngle0Pos + parentOffset).ToVector3D(lowerBone.ZPosition - lowerBone.TextureZPositionOffset);
            lowerBone.CurrentWorldAngle = -Matf.ToDegrees(Matf.CosineInterpolate(lowerIKBone.WorldRadianAngle - Matf.PiOver2,
                normal.Angle, normalAngle));

            List<AnimationJoint> lowerBoneJoints = lowerBone.GetChildJoints();
            // Only the next bone's position follows the lower bone, placed at the joint's rotated
            // offset minus its own rotated offset; its angle is left as it was.
            if(lowerBoneJoints.Count>0)
			{
                AnimationJoint angle0j = lowerBoneJoints[0];

				float angle0Angle = lowerIKBone.WorldRadianAngle - Matf.PiOver2;
                Vector2D angle0Offset = angle0j.OffsetFromParentBoneCenter;
                Vector2D angle0OffsetInChild = angle0j.OffsetFromChildBoneCenter;
                angle0Offset.X *= face;
                angle0OffsetInChild.X *= face;
                if (angle0j.childBone != null)
                    angle0j.childBone.CurrentWorldPos = lowerBone.CurrentWorldPos + angle0Offset.Rotated(angle0Angle)
                                                     - angle0OffsetInChild.Rotated(angle0Angle);
                 				
			}
		}

		public void DebugRenderIK(ColorF color, int face){
            // Drawing only happens for joints whose name contains "armright"; every other joint
            // returns at once.
            if (!Name.Contains("armright")) return;
			Vector2D start = worldPosition.ToVector2D();

			if(this.childBone != null)
			{
				AnimationJoint childJ = this.childBone.GetChildJoints()[0];
				Bone lowerBone = childJ.childBone;
                List<AnimationJoint> lowJoints = lowerBone.GetChildJoints();
				float upperDist = (-OffsetFromChildBoneCenter + childJ.OffsetFromParentBoneCenter).Magnitude;
				// Fresh segments built from pre-IK angles are drawn against ikTarget from the last
				// UpdateIK, so they show the solve without changing the stored records.
				var upper = new IKBone(start, upperDist, childBone.worldAngleBeforeIK);

                Vector2D endOffsetFromCenter = lowJoints.Count > 0 ? lowJoints[0].OffsetFromParentBoneCenter + lowerBone.EndOffsetFromCenter
                                                                   : lowerBone.EndOffsetFromCenter;

				float lowerDist = (-childJ.OffsetFromChildBoneCenter + endOffsetFromCenter).Magnitude;
                var lower = new IKBone(start, lowerDist, lowerBone.worldAngleBeforeIK);
				IKSolver.VisualizeSolve(upper, lower, ikTarget, face*IKFaceMultiplier, color);
				GraphicsManager.Core.DrawCircle(ikTarget.ToVector3D(0f), 3, color);
			}
		}
        
		public void SetFrame(float position){
			timeLines.SetPositionOnTimelines(position);
		}

		internal void MakeLatestAddedAnimationSlowdownInEnd(float slowdownStartPosPercentageOfAnimationLength)
		{
			timeLines.MakeLatestAddedAnimationSlowdownInEnd(slowdownStartPosPercentageOfAnimationLength);
		}

		internal void AddAnimationFinishedAction(Action animationFinishedActionToBeAddedToFirstAnimatedJoint)
		{
			timeLines.AddAnimationFinishedActionToLatestAddedAnimation(animationFinishedActionToBeAddedToFirstAnimatedJoint);
		}

		public Timeline GetTimeline(string name)
		{
			return timeLines.GetTimeline(name);
		}
 
		/// <summary>
		/// The new track fades in over fadeInTime while the others fade out.
		/// </summary>
		public void AddAnimation(AnimationTrack tr, int startFrame, float fadeInTime)
		{
			timeLines.AddAnimationFadingOutOthers(tr, startFrame, fadeInTime);
		}

		public void Free(){
			timeLines.FreeTimelines();
		}

		private float TimelineInterpolate(float value1, float value2, float interpolation){
			return Matf.LinearInterpolate(value1, value2, interpolation);
		}

        /// <summary>
        /// Detaches from the parent bone first, then releases this joint's timelines.
        /// </summary>
        public void Remove()
        {
            var parent = ParentBone;
            if (parent != null)
                parent.RemoveChildJoint(this);
            Free();
        }

		public override string ToString()
		{
			return Name + "  " + WorldPosition + "  " + localAngleDegrees;
		}
	}
}
