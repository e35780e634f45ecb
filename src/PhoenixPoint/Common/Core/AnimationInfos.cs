/*
 * Measures root motion of animation clips by sampling them on a GameObject, and caches the results
 * per clip as AnimInfo values. GetAnimInfo finds the motion point through GetMotionPoint and
 * samples the clip at its start and end to get the offset and rotation change. It then samples the
 * last fifth of the clip through GetEndPointVelocity to estimate end velocity and acceleration.
 * Sampling poses the object, so the Animator is re-evaluated afterwards.
 * GetAnimInfoForCurrentState sends the animator's current clip through the same cached path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Serialization;
using PhoenixPoint.Common.Entities.Characters;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
  public struct AnimInfo
  {
    public AnimationClip Clip;
    public string ClipName;
    public float Speed;
    public float AngularSpeed;
    public float Duration;
    public Vector3 Offset;
    public float OffsetMagnitude;
    public float AbsoluteAngleDegrees;
    public bool IsLooping;
    public Vector3 EndPointVelocity;
    public Vector3 EndPointAccel;

    public void Print()
    {
      Debug.Log(string.Join(Environment.NewLine, 
        "ClipName: " + ClipName, 
        "Speed: " + Speed,
        "AngularSpeed: " + AngularSpeed,
        "Duration: " + Duration,
        "Offset: " + Offset,
        "OffsetMagnitude: " + OffsetMagnitude,
        "AbsoluteAngleDegrees: " + AbsoluteAngleDegrees,
        "IsLooping: " + IsLooping,
        "EndPointVelocity: " + EndPointVelocity,
        "EndPointAccel: " + EndPointAccel));
    }
  }

  public class AnimationInfos
  {
    private Dictionary<AnimationClip, AnimInfo> _infos = new Dictionary<AnimationClip, AnimInfo>();

    private class AnimationClipOverrides : List<KeyValuePair<AnimationClip, AnimationClip>>
    {
      public AnimationClipOverrides(int capacity) : base(capacity)
      {
      }
      /// <summary>
      /// Pairs are found by the name of the key clip. The getter yields null when no key has that
      /// name, because Find returns a default pair, and the setter then does nothing.
      /// </summary>
      public AnimationClip this[string name]
      {
        get { return this.Find((x => x.Key.name.Equals(name))).Value; }
        set
        {
          int index = this.FindIndex((x => x.Key.name.Equals(name)));
          if (index != -1)
            this[index] = new KeyValuePair<AnimationClip, AnimationClip>(this[index].Key, value);
        }
      }
    }

    private AnimationClipOverrides _clipOverrides;

    /// <summary>
    /// Prefers the RootMotionNode of a CharacterBodyState on the object or a parent. Otherwise it
    /// looks for a child whose name ends in "Reference", then one ending in "root" in any letter
    /// case, and logs an error and returns null if neither exists.
    /// </summary>
    public static Transform GetMotionPoint(GameObject animatedObj)
    {
      Transform motionPoint = (Transform) null;
      Transform animatedTransform = animatedObj.transform;
      CharacterBodyState bodyState = animatedObj.GetComponentInParent<CharacterBodyState>();
      if ((bool) (UnityEngine.Object) bodyState)
      {
        motionPoint = bodyState.CharacterAddonsManager.RootMotionNode;
      }
      else
      {
        motionPoint = animatedTransform.FindTransformInChildren((Predicate<Transform>) (t => t.name.EndsWith("Reference")));
        if (!(bool) (UnityEngine.Object) motionPoint)
          motionPoint = animatedTransform.FindTransformInChildren((Predicate<Transform>) (t => t.name.ToUpper().EndsWith("ROOT")));
      }
      if (!(bool) (UnityEngine.Object) motionPoint)
        Debug.LogError((object) ("No motion point supplied in the CharacterBodyState component for '" + animatedObj.name + "'."));
      return motionPoint;
    }

    private static Vector3 GetCorePosition(GameObject animatedObj, Vector3 position)
    {
      Transform motionPoint = GetMotionPoint(animatedObj);
      // Adds the local position of the motion point's first child to the given position, so the
      // motion point needs at least one child.
      return motionPoint.GetChild(0).localPosition + position;
    }

    private static void GetEndPointVelocity(GameObject animatedObj, AnimationClip clip, out Vector3 velocity, out Vector3 acceleration)
    {
      Transform motionPoint = GetMotionPoint(animatedObj);
      var points = new Vector3[3];
      for (int i = 0; i < 3; ++i)
      {
        // Samples at 80%, 90% and 100% of the clip; for a 2 s clip that is 1.6, 1.8 and 2.0 s,
        // with a step of 0.2 s.
        clip.SampleAnimation(animatedObj, clip.length * (0.8f + i * 0.1f));
        points[i] = GetCorePosition(animatedObj, motionPoint.localPosition);
      }

      float deltaTime = 0.1f * clip.length;
      // These are backward differences: velocity is the last step's displacement over the step
      // time, and acceleration is the change between the two step velocities over that same time.
      Vector3 velocityPrev = (points[1] - points[0]) / deltaTime;
      Vector3 velocityCurr = (points[2] - points[1]) / deltaTime;

      velocity = velocityCurr;
      acceleration = (velocityCurr - velocityPrev) / deltaTime;
    }

    public bool GetAnimInfo(GameObject animatedObj, AnimationClip clip, out AnimInfo animInfo)
    {
      // A cache hit returns straight away; a null clip falls through and returns false with a
      // default AnimInfo.
      if ((object) clip != null && this._infos.TryGetValue(clip, out animInfo))
        return true;
      animInfo = new AnimInfo();
      if ((UnityEngine.Object) clip != (UnityEngine.Object) null)
      {
        var endPointVelocity = Vector3.zero;
        var endPointAccel = Vector3.zero;
        var offset = Vector3.zero;
        Quaternion startRotation = Quaternion.identity;
        Quaternion endRotation = Quaternion.identity;
        float angle = 0.0f;
        Transform motionPoint = GetMotionPoint(animatedObj);
        // With no motion point, the offset, angle and end-point vectors stay zero, but the
        // duration, looping flag and name are still stored and cached.
        if ((UnityEngine.Object) motionPoint != (UnityEngine.Object) null)
        {
          clip.SampleAnimation(animatedObj, 0.0f);
          Vector3 startPosition = motionPoint.localPosition;
          startRotation = motionPoint.rotation;
          clip.SampleAnimation(animatedObj, clip.length);
          Vector3 endPosition = motionPoint.localPosition;
          endRotation = motionPoint.rotation;
          offset = endPosition - startPosition;
          GetEndPointVelocity(animatedObj, clip, out endPointVelocity, out endPointAccel);
          // Quaternion.Angle is unsigned and at most 180, so a 90 degree turn either way gives 90
          // and a full turn gives 0.
          angle = Quaternion.Angle(startRotation, endRotation);
        }
        float magnitude = offset.magnitude;
        // Speeds divide by clip length, so an offset of 3 units over a 1.5 s clip gives a Speed of
        // 2. A zero-length clip yields infinity or NaN, as float division does.
        animInfo = new AnimInfo()
        {
          Duration = clip.length,
          AbsoluteAngleDegrees = angle,
          AngularSpeed = angle / clip.length,
          Offset = offset,
          OffsetMagnitude = magnitude,
          Speed = magnitude / clip.length,
          IsLooping = clip.isLooping,
          EndPointVelocity = endPointVelocity,
          EndPointAccel = endPointAccel,
          Clip = clip,
          ClipName = clip.name

        };
        // Sampling left the object in the pose of the clip's last frame; a zero-time update makes
        // the animator evaluate its current state again.
        Animator animator = animatedObj.GetComponent<Animator>();
        if ((UnityEngine.Object) animator != (UnityEngine.Object) null)
          animator.Update(0.0f);
        // The entry is keyed by clip only, so later calls with the same clip reuse these figures
        // even on a different GameObject.
        this._infos[clip] = animInfo;
        return true;
      }
      return false;
    }

    public bool GetAnimInfoForCurrentState(Animator animator, out AnimInfo animInfo)
    {
      animInfo = new AnimInfo();
      // Only layer 0 and only its first clip info are used, so clips blended in after the first
      // are ignored.
      AnimatorClipInfo[] currentAnimatorClipInfo = animator.GetCurrentAnimatorClipInfo(0);
      if (currentAnimatorClipInfo.Length == 0)
      {
        Debug.Log((object) "No clip info in the animator state.");
        return false;
      }
      if (this.GetAnimInfo(animator.gameObject, currentAnimatorClipInfo[0].clip, out animInfo))
        return true;
      return false;
    }
  }
}
