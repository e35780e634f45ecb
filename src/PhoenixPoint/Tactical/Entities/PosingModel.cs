/*
 * Poses a model by sampling one animation clip at a single moment: either a named animation
 * event's time or the clip's midpoint. When an avatar is given, the constructor gives the model a
 * disabled Animator driven by an override of the shared dummy controller. SamplePose swaps the
 * requested clip into that override and samples it. The last clip, time and event name are cached,
 * so repeating the same pose does nothing until Reset or CopyPoseFromPrototype clears the cache.
 */
using Base;
using Base.Utils;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	public class PosingModel
	{
		public GameObject Model { get; private set; }
		private AnimatorClipOverrides _clipOverrider;

		//last aplied anim state
		private AnimationClip _lastPoseClip;
		private float _lastPoseEventTime;
		private string _lastPoseEventName;

		public PosingModel(GameObject model, Avatar animatorAvatar)
		{
			Model = model;
			if (animatorAvatar != null)
			{
				var defaultAnimatorController =
					Base.Core.GameUtl.Game().GetComponent<Common.Core.SharedData>().DummyAnimatorController;
				_clipOverrider = new AnimatorClipOverrides(new AnimatorOverrideController(defaultAnimatorController));
				_clipOverrider.Controller.name = $"Overridden: {_clipOverrider.Controller.runtimeAnimatorController.name}";
				var animator = Model.GetComponent<Animator>();
				if (animator == null)
				{
					animator = Model.AddComponent<Animator>();
				}

				// Assign a valid animation controller to the animator for the given model.
				animator.runtimeAnimatorController = _clipOverrider.Controller;

				// Assign the correct avatar for skinned mesh model rigs.
				// Otherwise SampleAnimation() is unable to update bone positions.
				animator.avatar = animatorAvatar;
				// The disabled animator does not update by itself, so the pose changes only
				// through the SampleAnimation calls below.
				animator.enabled = false;
			}
		}

		public static bool GetClipEventTime(AnimationClip clip, string eventName, out float eventTime)
		{
			// A null or empty event name picks the midpoint, so a 2 s clip gives 1 s. A negative
			// time from GetEventTime means the event was not found; it is logged, also falls back
			// to the midpoint, and makes the method return false.
			eventTime = string.IsNullOrEmpty(eventName) ? clip.length / 2 : clip.GetEventTime("OnAnimEvent", eventName);
			if (eventTime < 0)
			{
				Debug.LogError($"Animation event {eventName} not found in clip '{clip.name}'. Please report this!", clip);
				eventTime = clip.length / 2;
				return false;
			}

			return true;
		}

		public bool SamplePose(AnimationClip clip, string eventName)
		{
			var eventTime = _lastPoseEventTime;
			// The event time is looked up again only when the clip or event name changed.
			// Otherwise the cached time is reused, so the float overload sees the same clip and
			// time and skips sampling.
			if (_lastPoseClip != clip || _lastPoseEventName != eventName)
			{
				GetClipEventTime(clip, eventName, out eventTime);
			}
			var applied = SamplePose(clip, eventTime);
			// The float overload clears the event name, so it is stored again after that call.
			_lastPoseEventName = eventName;
			return applied;
		}

		public bool SamplePose(AnimationClip clip, float eventTime)
		{
			_lastPoseEventName = null;
			if (_lastPoseClip == clip && _lastPoseEventTime == eventTime)
			{
				return false;
			}
			if (_clipOverrider != null)
			{
				var dummyClip = _clipOverrider.First().Key; //just need one clip key, no need to reset all
				_clipOverrider[dummyClip] = clip;
				_clipOverrider.ApplyOverrides();
				clip.SampleAnimation(Model, eventTime);
			}
			_lastPoseClip = clip;
			_lastPoseEventTime = eventTime;
			// Without an avatar there is no overrider, so nothing is sampled and false is
			// returned, yet the clip and time are still cached.
			return _clipOverrider != null;
		}

		public void Reset()
		{
			_lastPoseClip = null;
			_lastPoseEventName = null;
			// The cleared clip makes the next SamplePose call miss the cache and sample again.
			_lastPoseEventTime = -1;
		}

		public void CopyPoseFromPrototype(Transform proto)
		{
			// The model now shows the prototype's pose rather than the last sampled clip, so the
			// root's local transform is zeroed and the cache is reset.
			Model.transform.CopyPoseFrom(proto);
			Model.transform.localPosition = Vector3.zero;
			Model.transform.localRotation = Quaternion.identity;
			Model.transform.localScale = Vector3.one;
			Reset();
		}
	}
}
