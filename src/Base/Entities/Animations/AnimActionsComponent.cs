/*
 * Swaps animator clips while actions are active. The component takes its own Animator on
 * Initialize, or one passed to SetAnimator, builds clip overrides for it, and logs any configured
 * clip that the animator cannot override. ActivateAction and DeactivateAction find the action's
 * set through the def, write or null the override for each replaced clip, and by default push the
 * result to the animator straight away. The two lookup methods search a set's replacements in list
 * order and return the first hit.
 */
using Base.Defs;
using Base.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Base.Entities.Animations
{
	public class AnimActionsComponent : DefineableBehavior
	{
		public AnimActionsComponentDef AnimActionsComponentDef
		{
			get
			{
				return this.Def<AnimActionsComponentDef>();
			}
		}

		public Animator Animator
		{
			get;
			protected set;
		}

		public List<AnimActionAnimSetDef> AnimActionSets => AnimActionsComponentDef.AnimActionSets;

		protected AnimatorClipOverrides ClipOverrides;

		/// <summary>
		/// Tracks which actions were activated; only ActivateAction and DeactivateAction change it.
		/// </summary>
		protected HashSet<AnimActionDef> ActiveActions = new HashSet<AnimActionDef>();


		public override void Initialize()
		{
			base.Initialize();
			// Without an Animator on this object, SetAnimator must be called before any action is
			// activated, because ClipOverrides stays null until then.
			Animator ownAnimator = GetComponent<Animator>();
			if (ownAnimator != null)
			{
				SetAnimator(ownAnimator);
			}
		}

		public void SetAnimator(Animator animator)
		{
			Animator = animator;
			ClipOverrides = AnimatorClipOverrides.CreateAnimatorClipOverrides(animator);
			ValidateActionsWithAnimator();
		}

		public void ValidateActionsWithAnimator()
		{
			// Takes every ToReplace clip across all sets, once each; any clip not returned by
			// GetOverridableClips is logged as an error.
			IEnumerable<AnimationClip> expected = AnimActionSets.SelectMany((AnimActionAnimSetDef actionSet) => actionSet.ClipReplacements, (AnimActionAnimSetDef actionSet, AnimClipReplacement replacement) => replacement.ToReplace).Distinct();
			IEnumerable<AnimationClip> overridableClips = ClipOverrides.GetOverridableClips();
			foreach (AnimationClip item in expected.Except(overridableClips))
			{
				Debug.LogError("AnimActionComponent from def " + AnimActionsComponentDef.name + " cannot replace clip " + item.name + " because it does not exist in animator " + Animator.name, this);
			}
		}

		public void ActivateAction(AnimActionDef animAction, bool applyImmediately = true)
		{
			AnimActionAnimSetDef animSet = AnimActionsComponentDef.GetAnimSet(animAction);
			ActiveActions.Add(animAction);
			foreach (AnimClipReplacement clipReplacement in animSet.ClipReplacements)
			{
				ClipOverrides[clipReplacement.ToReplace] = clipReplacement.Replacement;
			}
			// Passing false lets a caller change several actions and then call ApplyActiveActions
			// once.
			if (applyImmediately)
			{
				ApplyActiveActions();
			}
		}

		public void DeactivateAction(AnimActionDef animAction, bool applyImmediately = true)
		{
			AnimActionAnimSetDef animSet = AnimActionsComponentDef.GetAnimSet(animAction);
			ActiveActions.Remove(animAction);
			foreach (AnimClipReplacement clipReplacement in animSet.ClipReplacements)
			{
				ClipOverrides[clipReplacement.ToReplace] = null;
			}
			if (applyImmediately)
			{
				ApplyActiveActions();
			}
		}

		public void ApplyActiveActions()
		{
			ClipOverrides.ApplyOverrides();
		}

		public bool GetActionEventClipAndTime(out AnimationClip clip, out float time, AnimActionDef animAction, string eventName, string strParamStart = null)
		{
			clip = null;
			time = -1f;
			AnimActionAnimSetDef animSet = AnimActionsComponentDef.GetAnimSet(animAction);
			if (animSet == null)
			{
				return false;
			}
			foreach (AnimClipReplacement clipReplacement in animSet.ClipReplacements)
			{
				// A negative time means the event is not in that clip, so the search moves on. On
				// false, clip stays null and time is -1 or the last negative result.
				time = UnityUtil.GetEventTime(clipReplacement.Replacement, eventName, strParamStart);
				if (!(time < 0f))
				{
					clip = clipReplacement.Replacement;
					return true;
				}
			}
			return false;
		}

		public AnimClipReplacement GetActionReplacement(AnimActionDef animAction, AnimAnnotationDef search)
		{
			AnimActionAnimSetDef animSet = AnimActionsComponentDef.GetAnimSet(animAction);
			if (animSet == null)
			{
				return null;
			}
			foreach (AnimClipReplacement clipReplacement in animSet.ClipReplacements)
			{
				// A replacement with no Annotation never matches.
				if (AnimAnnotationDef.Matches(clipReplacement.Annotation, search))
				{
					return clipReplacement;
				}
			}
			return null;
		}
	}
}
