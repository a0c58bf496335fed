/*
 * Combines the values of several animation timelines into one, weighted by fade weight.
 * AddAnimationFadingOutOthers fades in the timeline for one track, creating it if needed, and
 * fades out all the others. AdvanceAnimations steps every timeline, drops those whose weight
 * reached zero and stores the weighted average in CurrentValue. The remaining methods work on all
 * stored timelines, or only on those playing the most recently added track.
 */
namespace TE
{
	using System;
	using System.Collections.Generic;
	using AdvanceMath;

	public class TimelineBlender
	{
		public float CurrentValue {
			get {
				return currentValue;
			}
		}
		
		List<Timeline> timeLines = new List<Timeline>();
		private float currentValue;
		private AnimationTrack latestAddedAnimation;
		
		/// <summary>
		/// Write-only, and it reaches only the timelines present now; timelines added later keep
		/// their own interpolation.
		/// </summary>
		public AnimationInterpolation Interpolation {
			set {
				// sets the intrpolation type for all timelines
				foreach (Timeline line in timeLines)
					line.Interpolation = value;
			}
		}

		/// <summary>
		/// A track that already has a timeline is faded in again rather than restarted, so
		/// startFrame applies only to a new timeline. The same time is used to fade out the others.
		/// </summary>
		public void AddAnimationFadingOutOthers (AnimationTrack animation, int startFrame, float fadeInTime)
		{
			bool foundAnimationTimeline = false;
			for (int i = timeLines.Count-1; i > -1; i--)
			{
				Timeline line = timeLines[i];
				if (line.CurrentAnimation != animation) {
					line.FadeOut(fadeInTime);
				}
				else {
					line.FadeIn(fadeInTime);
					foundAnimationTimeline = true;
				}
			}
			if (!foundAnimationTimeline) {
				Timeline newLine = new Timeline ();
				newLine.IsActive = true;
				newLine.SetAnimation (animation, startFrame);
				timeLines.Add(newLine);
				newLine.FadeIn(fadeInTime);
			}
			latestAddedAnimation = animation;
		}
		
		internal void AdvanceAnimations (float deltaTime)
		{
			float valueSummed = 0;
			float fadeWeightsSummed = 0;
			int count = timeLines.Count-1;
			// Iterating backward keeps RemoveAt from shifting items that haven't been visited yet.
			for (int i = count; i > -1; i--)
			{
				Timeline timeline = timeLines[i];
				timeline.AdvanceAnimation(deltaTime);
				// Timelines at zero weight or below are removed, deactivated and reset.
				if (timeline.FadeWeight <= 0) {
					timeLines.RemoveAt(i);
					timeline.IsActive = false;
					timeline.Reset();
				}
				else {
					valueSummed += timeline.CurrentValue*timeline.FadeWeight;
					fadeWeightsSummed += timeline.FadeWeight;
				}
			}
			// Weighted average: values 2 and 6 with weights 0.75 and 0.25 give (1.5 + 1.5) / 1 =
			// 3. With no timelines left, the value is 0.
			currentValue = fadeWeightsSummed == 0f ? 0f : valueSummed/fadeWeightsSummed;
		}
		
		/// <summary>
		/// Returns the first timeline whose track has that name, or null.
		/// </summary>
		internal Timeline GetTimeline (string animationName)
		{
			int count = timeLines.Count;
			for (int i = 0; i < count; i++)
			{
				Timeline timeline = timeLines[i];
				if (timeline.CurrentAnimation != null
					&& timeline.CurrentAnimation.Name == animationName)
				{
					return timeline;
				}
			}
			return null;
		}
		
		internal void SetPositionOnTimelines (float position)
		{
			int count = timeLines.Count-1;
			for (int i = count; i > -1; i--)
			{
				Timeline timeline = timeLines[i];
				timeline.SetPositionOnTimeline(position);
			}
		}
		
		/// <summary>
		/// Every timeline is deactivated and reset, but all of them stay in the list.
		/// </summary>
		internal void FreeTimelines ()
		{
			int count = timeLines.Count-1;
			for (int i = count; i > -1; i--)
			{
				Timeline timeline = timeLines[i];
				timeline.IsActive = false;
				timeline.Reset();
			}
		}
		
		/// <summary>
		/// Only timelines still playing the track last passed to AddAnimationFadingOutOthers are
		/// affected. If that timeline has already been removed, nothing happens.
		/// </summary>
		internal void MakeLatestAddedAnimationSlowdownInEnd (float slowdownStartPosPercentageOfAnimationLength)
		{
			int count = timeLines.Count-1;
			for (int i = count; i > -1; i--)
			{
				Timeline timeline = timeLines[i];
				if (timeline.CurrentAnimation == latestAddedAnimation) {
					timeline.SlowDownOnEnd(slowdownStartPosPercentageOfAnimationLength);
				}
			}
		}
		
		internal void AddAnimationFinishedActionToLatestAddedAnimation (Action animationFinishedActionToBeAddedToFirstAnimatedJoint)
		{
			int count = timeLines.Count-1;
			for (int i = count; i > -1; i--)
			{
				Timeline timeline = timeLines[i];
				if (timeline.CurrentAnimation == latestAddedAnimation) {
					timeline.AddAnimationFinishedAction(animationFinishedActionToBeAddedToFirstAnimatedJoint);
				}
			}
		}
	}
}
