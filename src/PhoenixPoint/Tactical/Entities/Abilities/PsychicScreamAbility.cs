/*
 * Deals an area damage payload centred on the caster, either for real during a played action or
 * into a DamagePredictor for previews. Activation runs a coroutine that puts the ability's own
 * clip in place of the actor's default action clip, plays it, shows a notification, applies the
 * payload, and then waits for the animation to end. Both the real path and the simulated path go
 * through ApplyDamagePayload. The IDamageDealer members report the payload's damage, range and
 * projectile count with the actor's stat bonuses added.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class PsychicScreamAbility : TacticalAbility, IDamageDealer, IAttackAbility
	{
		public PsychicScreamAbilityDef PsychicScreamAbilityDef => BaseDef as PsychicScreamAbilityDef;


		/// <summary>
		/// Actors of the viewer's faction always count as having targets, while any other actor
		/// needs GetTargets to return at least one.
		/// </summary>
		public override bool HasValidTargets => TacticalActorBase.IsFromViewerFaction || GetTargets().Any();


		public override bool SimulatesDamage => true;


		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			PlayAction(PsychicScreamCrt, parameter);
		}


		public override void Simulate(TacticalAbilityTarget target, DamagePredictor predictor)
		{
			ApplyDamagePayload(predictor);
		}


		private IEnumerator<NextUpdate> PsychicScreamCrt(PlayingAction action)
		{
			var psySoundAction = TacticalActor.ActorAnimActions
				.GetAnimAction<TacActorSimpleAbilityAnimActionDef>(this);

			// Replacing the default action clip and then calling ApplyOverrides makes the
			// following DoActionAnimation(false) play the scream clip.
			TacticalActor.AnimatorOverrides[TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip]
				= psySoundAction.Clip;

			TacticalActor.AnimatorOverrides.ApplyOverrides();

			yield return Timing.Call(DoActionAnimation(false));

			TacticalActor.TacticalActorView.ShowNotification("Ability", this);

			// Every actor on the map is held force-targetable only while the payload lands, and
			// the using block releases the lock before the wait for the animation.
			using (new MultiForceTargetableLock(TacticalActorBase.Map.GetActors<TacticalActorBase>()))
			{
				ApplyDamagePayload(null);
			}

			yield return Timing.Call(WaitForActionAnimationEnd());
		}


		private void ApplyDamagePayload(DamagePredictor predictor)
		{
			var effectTarget = new EffectTarget
			{
				Position = TacticalActor.Pos
			};

			var param = new DamageEffect.Params
			{
				DamageOrigin = TacticalActor.Pos
			};

			// All actors of the caster's faction go into CharactersToIgnore, so allies inside the
			// area take no damage from the payload.
			var tacticalActors = TacticalActor.TacticalFaction.TacticalActors.ToArray();
			param.CharactersToIgnore = tacticalActors;
			effectTarget.Param = param;

			// Simulate passes its predictor here, and the coroutine passes null.
			GetDamagePayload().ApplyDamagePayload(
				default(CastHit),
				default(Vector3), this, predictor, effectTarget);
		}


		// IDamageDealer methods...
		//

		public DamagePayload GetDamagePayload() => PsychicScreamAbilityDef.DamagePayload;


		public float GetDamage() => GetDamagePayload().GenerateDamageValue(TacticalActor.CharacterStats.BonusAttackDamage);

		public float GetMaxRange() => GetDamagePayload().GetAbilityMaxRangeByDeliveryType(OriginTargetData.Range, TacticalActor.CharacterStats.BonusAttackRange);


		public int GetProjectilesPerShot() => GetDamagePayload().GenerateProjectilesPerShot(TacticalActor.CharacterStats.BonusProjectilesPerShot);


		public Weapon TryGetWeapon() => Source as Weapon;


		public TacticalActor GetTacticalActor() => TacticalActor;


		public bool IsSilent => Global.ContainsSubset<GameTagDef>(PsychicScreamAbilityDef.SkillTags, TacticalActorBase.SharedData.SharedGameTags.SilentTags, false, null);


		public TacticalAbilityTarget GetAttackActorTarget(TacticalActorBase actor, AttackType attackType)
		{
			foreach (var target in GetTargets())
			{
				if (target.GetTargetActor() == actor)
				{
					return target;
				}
			}

			return null;
		}
	}
}
