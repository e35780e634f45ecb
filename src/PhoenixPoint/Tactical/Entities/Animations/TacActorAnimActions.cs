/*
 * Picks the animation clip sets a tactical actor uses and swaps them into its animator. Setup
 * stores the actor and the animator overrides, selects the default idle and navigation sets, and
 * keeps their clips as _clipKeys. SetActiveNumberOfHands and ActivateShootingClips later choose
 * sets that match the selected equipment and apply them over those default clips. Every selection
 * goes through TryGetAnimAction, which scans the AnimActions of the effective def in order and
 * takes the first entry of the requested type whose Match accepts the context. Setup must run
 * first, because the other methods rely on the actor, overrides and keys it stores.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	public class TacActorAnimActions : DefineableBehavior
	{
		public TacActorAnimActionsDef TacActorAnimActionsDefOverride { get; set; }

		/// <summary>
		/// A set override wins over the def attached to this behaviour, so assigning
		/// TacActorAnimActionsDefOverride redirects every later lookup.
		/// </summary>
		public TacActorAnimActionsDef TacActorAnimActionsDef
		{
			get
			{
				return this.TacActorAnimActionsDefOverride ?? this.Def<TacActorAnimActionsDef>();
			}
		}

		public TacActorIdleAnimActionDef ActiveIdleClips { get; private set; }

		public TacActorNavAnimActionDef ActiveNavigationClips { get; private set; }

		public int ActiveNumberOfHands { get; private set; } = -1;

		public void Setup(AnimatorClipOverrides animatorOverrides, TacticalActor tacticalActor)
		{
			this._tacticalActor = tacticalActor;
			this._animatorOverrides = animatorOverrides;
			this.ActiveIdleClips = this.GetAnimAction<TacActorIdleAnimActionDef>(new DefaultAnimActionContext());
			this.ActiveNavigationClips = this.GetAnimAction<TacActorNavAnimActionDef>(new DefaultAnimActionContext());
			// These default clips become the fixed keys that later swaps replace; if no default
			// idle set matched, the keys stay null and SetActiveNumberOfHands never applies idle
			// or navigation overrides.
			this._clipKeys = this.ConcatAllActiveClips();
		}

		/// <summary>
		/// Idle clips come first, then navigation clips (an empty array if no navigation set is
		/// active); returns null when no idle set is active. Keys and replacements are both built
		/// here, so they line up index for index.
		/// </summary>
		private AnimationClip[] ConcatAllActiveClips()
		{
			if (this.ActiveIdleClips != null)
			{
				return (from c in this.ActiveIdleClips.GetAllClips().Concat((this.ActiveNavigationClips != null) ? this.ActiveNavigationClips.GetAllClips() : new AnimationClip[0])
				select c).ToArray<AnimationClip>();
			}
			return null;
		}

		public void SetActiveNumberOfHands(Equipment selectedEquipment)
		{
			// A shoot context with no target, position or ability, so the filters see only the
			// actor and the equipment.
			TacActorShootAnimActionDef.ShootContext context = TacActorShootAnimActionDef.MakeContext(this._tacticalActor, selectedEquipment, null, default(Vector3), null);
			this.ActiveIdleClips = this.GetAnimAction<TacActorIdleAnimActionDef>(context);
			this.ActiveNavigationClips = this.GetAnimAction<TacActorNavAnimActionDef>(context);
			// Equipment that is not a weapon changes only the idle and navigation sets and leaves
			// the shooting clips as they were.
			if (selectedEquipment is Weapon)
			{
				this.ActivateShootingClips((Weapon)selectedEquipment, null, default(Vector3), null);
			}
			if (this._clipKeys != null)
			{
				this._animatorOverrides.ApplyOverrides(this._clipKeys, this.ConcatAllActiveClips());
			}
		}

		public TacActorShootAnimActionDef ActivateShootingClips(Equipment selectedEquipment, TacticalAbilityTarget target = null, Vector3 shootFromPos = default(Vector3), ShootAbility shootAbility = null)
		{
			TacActorShootAnimActionDef.ShootContext context = TacActorShootAnimActionDef.MakeContext(this._tacticalActor, selectedEquipment, target, shootFromPos, shootAbility);
			TacActorShootAnimActionDef animAction = this.GetAnimAction<TacActorShootAnimActionDef>(context);
			// No matching set: GetAnimAction has already logged an error, and the animator is left
			// untouched.
			if (animAction == null)
			{
				return null;
			}
			// The matched set's clips are the replacements and the default shoot set's clips are
			// the keys; both come from GetAllClips, so slot i of one pairs with slot i of the
			// other.
			AnimationClip[] allClips = animAction.GetAllClips((shootAbility != null) ? shootAbility.ShootAbilityDef : null);
			TacActorShootAnimActionDef defaultAnimAction = this.GetAnimAction<TacActorShootAnimActionDef>(new DefaultAnimActionContext());
			AnimationClip[] original = defaultAnimAction.GetAllClips(null);
			this._animatorOverrides.ApplyOverrides(original, allClips);
			return animAction;
		}

		public TacActorStepInOutClips GetWeaponStepInOutAnimations(Equipment equipment)
		{
			// The matched set's step-back clips are returned as the step-in pair.
			TacActorShootAnimActionDef animAction = this.GetAnimAction<TacActorShootAnimActionDef>(TacActorShootAnimActionDef.MakeContext(this._tacticalActor, equipment, null, default(Vector3), null));
			return new TacActorStepInOutClips
			{
				StepOutLeft = animAction.StepOutLeft,
				StepOutRight = animAction.StepOutRight,
				StepInLeft = animAction.StepBackLeft,
				StepInRight = animAction.StepBackRight
			};
		}

		public T GetAnimAction<T>(object context) where T : TacActorAnimActionBaseDef
		{
			// A null result is logged as an error naming the context (through its ToString), this
			// object, the def and the requested type, and is then returned anyway, so callers
			// still get null.
			T result = this.TryGetAnimAction<T>(context);
			if (result == null)
			{
				Debug.LogError(string.Format("Could not find proper Anim Action for context \"{0}\" at \"{1}\". Check \"{2}\", type \"{3}\".", new object[]
				{
					context,
					base.name,
					(this.TacActorAnimActionsDef != null) ? this.TacActorAnimActionsDef.name : "null",
					typeof(T).Name
				}), this);
			}
			return result;
		}

		public T TryGetAnimAction<T>(object context) where T : TacActorAnimActionBaseDef
		{
			if (this.TacActorAnimActionsDef == null)
			{
				Debug.LogWarning("Trying to display a character with missing idle animations. Character without TacAnimActionsDef.");
				return default(T);
			}
			// The first entry that is a T and accepts the context wins, so the order of
			// AnimActions decides between overlapping entries; a general entry placed earlier
			// shadows more specific ones after it.
			return (T)((object)(from a in this.TacActorAnimActionsDef.AnimActions
			where a is T && a.Match(context)
			select a).FirstOrDefault<TacActorAnimActionBaseDef>());
		}

		/// <summary>
		/// Default idle and navigation clips captured in Setup; later idle and navigation swaps
		/// always key on these.
		/// </summary>
		private AnimationClip[] _clipKeys;

		private AnimatorClipOverrides _animatorOverrides;

		private TacticalActor _tacticalActor;
	}
}
