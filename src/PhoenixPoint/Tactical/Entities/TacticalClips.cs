/*
 * Serializable containers of animation clips, grouped by use: navigation, idle and shooting sets,
 * plus small start/loop/stop and turn sequences. A generic holder keeps one set for each hand
 * count (zero, one or two) and picks a set by that count. The sequence types can fetch AnimInfo
 * for their clips from the actor's shared AnimationInfos, giving up at the first clip that is not
 * found. Each clip set builds its AllClips array once, by reflection over its AnimationClip
 * values, on first access and reuses it afterwards.
 */
using System;
using PhoenixPoint.Common.Core;
using UnityTools;
using System.Linq;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    [Serializable]
    public abstract class TacticalClipsHandVariations<TClips>
    {
        /// <summary>
        /// GetDefaultClips passes this value to GetClips, and the inspector range matches the three
        /// hand counts GetClips accepts.
        /// </summary>
        [Tooltip("What is the initial clip set (for how many hands) in the Animator.")]
        [Range(0, 2)]
        public int InitialHandsClipSet = 2;
        public TClips ZeroHandClips;
        public TClips OneHandClips;
        public TClips TwoHandClips;

        /// <summary>
        /// Any hand count other than 0, 1 or 2 throws InvalidOperationException.
        /// </summary>
        public TClips GetClips(int hands)
        {
            switch (hands)
            {
                case 0: return ZeroHandClips;
                case 1: return OneHandClips;
                case 2: return TwoHandClips;
                default:
                    throw new InvalidOperationException("Invalid number of hands clip set requested");
            }
        }

        public TClips GetDefaultClips()
        {
            return GetClips(InitialHandsClipSet);
        }
    }

    [Serializable]
    public class ClipSequence
    {
        public AnimationClip Start;
        public AnimationClip Loop;
        public AnimationClip Stop;

        /// <summary>
        /// Uses Unity object truthiness, so an unassigned clip counts as missing.
        /// </summary>
        public bool HasAllAnimations => Start && Loop && Stop;

        /// <summary>
        /// Looks up Start, Loop and Stop in that order and returns false at the first clip with no
        /// info for this actor's animator.
        /// </summary>
        public bool GetAllInfosFromAnimator(TacticalActor actor, out AnimInfo start, out AnimInfo loop, out AnimInfo stop)
        {
            // All three outs start as a default AnimInfo, so they are assigned even on an early
            // return, and those after a failed lookup stay default.
            stop = loop = start = new AnimInfo();
            if(!actor.SharedData.AnimationInfos.GetAnimInfo(actor.Animator.gameObject, this.Start, out start))
            {
                return false;
            }
            if (!actor.SharedData.AnimationInfos.GetAnimInfo(actor.Animator.gameObject, this.Loop, out loop))
            {
                return false;
            }
            if (!actor.SharedData.AnimationInfos.GetAnimInfo(actor.Animator.gameObject, this.Stop, out stop))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an array of clips. The result can contain nulls.
        /// </summary>
        public AnimationClip[] GetAllClips()
        {
            return new AnimationClip[] { Start, Loop, Stop };
        }
    }

    [Serializable]
    public class TurnAnimationSequence
    {
        public AnimationClip Start;
        public AnimationClip LeftLoop;
        public AnimationClip RightLoop;
        public AnimationClip Stop;

        /// <summary>
        /// True only when all four clips are assigned.
        /// </summary>
        public bool HasAllAnimations => Start && LeftLoop && RightLoop && Stop;

        /// <summary>
        /// Returns an array of clips. The result can contain nulls.
        /// </summary>
        public AnimationClip[] GetAllClips()
        {
            // The order is fixed as Start, LeftLoop, RightLoop, Stop, and unassigned slots stay in
            // place as nulls.
            return new AnimationClip[] { Start, LeftLoop, RightLoop, Stop };
        }
    }

    [Serializable]
    public class OneShotTurn
    {
        public AnimationClip Left;
        public AnimationClip Right;

        public bool HasAllAnimations => Left && Right;

        /// <summary>
        /// Same early-exit lookup as ClipSequence, first for Left and then for Right; right stays
        /// default if the Left lookup fails.
        /// </summary>
        public bool GetAllInfosFromAnimator(TacticalActor actor, out AnimInfo left, out AnimInfo right)
        {
            right = left = new AnimInfo();
            if (!actor.SharedData.AnimationInfos.GetAnimInfo(actor.Animator.gameObject, this.Left, out left))
            {
                return false;
            }
            if (!actor.SharedData.AnimationInfos.GetAnimInfo(actor.Animator.gameObject, this.Right, out right))
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Contains all navigation animations used with hand weapon kit
    /// </summary>
    [Serializable]
    public class NavigationClips: InspectorCopyableBase
    {
        public AnimationClip RunForward;
        public ClipSequence ClimbUpLadder;
        public ClipSequence ClimbDownLadder;
        public ClipSequence DropDown;
        public ClipSequence JumpOverAndDropDown;
        public ClipSequence FallNoSupport;
        public ClipSequence JetJump;
        public ClipSequence Run;
        public ClipSequence Mount;
        public AnimationClip RamPrepare;
        public ClipSequence Ram;
        public AnimationClip RamFinish;
        public AnimationClip MountIdle;

        public AnimationClip JumpUpOneLevel;
        public AnimationClip JumpOverLowWall;

        public AnimationClip JumpOverLowObstacle;
        public AnimationClip ClimbUpLowObstacle;
        public AnimationClip ClimbDownLowObstacle;

        public OneShotTurn Skids;
        public TurnAnimationSequence TurnSequence;

        /// <summary>
        /// Excluded from serialization, so after loading it starts as null and is rebuilt on first
        /// access.
        /// </summary>
        [NonSerialized]
        private AnimationClip[] _cache;

        public AnimationClip[] AllClips
        {
            get
            {
                // Built once on first access; a clip field assigned after that is not picked up by
                // the cached array.
                return _cache ?? (_cache = ReflectionHelper.GetVariableValues<AnimationClip>(this).ToArray());
            }
        }
    }

    [Serializable]
    public class NavigationClipsVariations: TacticalClipsHandVariations<NavigationClips>
    {
    }

    /// <summary>
    /// Contains all idle-related animations used with hand weapon kit
    /// </summary>
    [Serializable]
    public class IdleClips : InspectorCopyableBase
    {
        public AnimationClip LowIdle;
        public AnimationClip LowIdleAlert;
        public AnimationClip HighIdle;
        public AnimationClip HighIdleAlert;

        public AnimationClip LowHolsterWeapon;
        public AnimationClip LowDrawOutWeapon;
        public AnimationClip HighHolsterWeapon;
        public AnimationClip HighDrawOutWeapon;

        public AnimationClip Death;

        [NonSerialized]
        private AnimationClip[] _cache;

        public AnimationClip[] AllClips
        {
            get
            {
                // Same lazy reflection cache as NavigationClips.AllClips, built from this set's
                // clip fields.
                return _cache ?? (_cache = ReflectionHelper.GetVariableValues<AnimationClip>(this).ToArray());
            }
        }
    }

    /// <summary>
    /// Contains all shoot-related animations used with hand weapon kit
    /// </summary>
    [Serializable]
    public class ShootClips : InspectorCopyableBase
    {
        public AnimationClip ShootLoop;
        public AnimationClip ShootEnd;

        [NonSerialized]
        private AnimationClip[] _cache;

        public AnimationClip[] AllClips
        {
            get
            {
                // Same lazy reflection cache, here over the two shooting clips.
                return _cache ?? (_cache = ReflectionHelper.GetVariableValues<AnimationClip>(this).ToArray());
            }
        }
    }

    [Serializable]
    public class IdleClipsVariations : TacticalClipsHandVariations<IdleClips>
    {
    }
}
