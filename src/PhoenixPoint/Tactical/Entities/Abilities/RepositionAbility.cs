/*
 * Moves the actor to a chosen position as a movement ability that also serves as a hurt reaction.
 * Targets are default positions the actor can stand on and reach by a complete path within
 * MaxMoveRange. Reposition may first apply a preparation effect, then navigates, and shows the
 * actors that became revealed on the way. Range either comes from the targeting data or is scaled
 * from the actor's max action points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Effects;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class RepositionAbility : TacticalHurtReactionAbility, IMoveAbility
	{
		public RepositionAbilityDef RepositionAbilityDef
		{
			get
			{
				return this.Def<RepositionAbilityDef>();
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return this.GetTargets().Any<TacticalAbilityTarget>();
			}
		}

		/// <summary>
		/// For example, 0.5 with 4 max action points gives a range of 2. At 0 or below,
		/// OriginTargetData returns its base data unchanged, so the two properties never call each
		/// other in a loop.
		/// </summary>
		public float MaxMoveRange
		{
			get
			{
				if (this.RepositionAbilityDef.AmountOfMovementToUseAsRange > 0f)
				{
					return this.RepositionAbilityDef.AmountOfMovementToUseAsRange * this.TacticalActor.MaxActionPoints;
				}
				return this.OriginTargetData.Range;
			}
		}

		/// <summary>
		/// The full range stands in as the cost, and GetTargetsData reports that same value as the
		/// path length for every target.
		/// </summary>
		public float MaxActionPointCost
		{
			get
			{
				return this.MaxMoveRange;
			}
		}

		public float DistanceToAPFactor
		{
			get
			{
				return this.TacticalActor.TacticalNav.DistanceToAPFactor;
			}
		}

		public IEnumerable<MoveAbilityTargetData> GetTargetsData(TacticalPathRequest pathRequest = null)
		{
			foreach (TacticalAbilityTarget target in this.GetTargets())
			{
				yield return new MoveAbilityTargetData
				{
					Position = target.PositionToApply,
					PathLength = this.MaxActionPointCost
				};
			}
			yield break;
		}

		public float GetNormalizedZoneRange(float inputNormalizedZoneRange)
		{
			return inputNormalizedZoneRange;
		}

		/// <summary>
		/// When the range is scaled, a clone carries the new range, so the shared base targeting
		/// data is never changed.
		/// </summary>
		public override TacticalTargetData OriginTargetData
		{
			get
			{
				if (this.RepositionAbilityDef.AmountOfMovementToUseAsRange <= 0f)
				{
					return base.OriginTargetData;
				}
				TacticalTargetData targetData = base.OriginTargetData.Clone();
				targetData.Range = this.MaxMoveRange;
				return targetData;
			}
		}

		/// <summary>
		/// The actor's own position counts only when SamePositionIsValidTarget is set. Every other
		/// position has to pass CanRepositionTo.
		/// </summary>
		public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
		{
			IEnumerable<TacticalAbilityTarget> baseTargets = base.GetDefaultTargets(targetData, sourceActor, sourcePosition);
			foreach (TacticalAbilityTarget tacticalAbilityTarget in baseTargets)
			{
				if (this.TacticalActor.IsOnPosition(tacticalAbilityTarget.PositionToApply, 0f))
				{
					if (this.RepositionAbilityDef.SamePositionIsValidTarget)
					{
						yield return tacticalAbilityTarget;
					}
				}
				else if (this.CanRepositionTo(tacticalAbilityTarget.PositionToApply))
				{
					yield return tacticalAbilityTarget;
				}
			}
			yield break;
		}

		/// <summary>
		/// Picks a random valid target, falling back to the actor's current position when there is
		/// none.
		/// </summary>
		protected override TacticalAbilityTarget GetHurtReactionTarget()
		{
			TacticalAbilityTarget[] targets = this.GetTargets().ToArray<TacticalAbilityTarget>();
			if (targets.Length == 0)
			{
				return new TacticalAbilityTarget(this.TacticalActor.Pos);
			}
			return targets.GetRandomElement(null);
		}

		public override void Activate(object parameter)
		{
			base.Activate(parameter);
			base.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.Reposition), parameter);
		}

		/// <summary>
		/// Stops any navigation still running when the action ends.
		/// </summary>
		protected override void OnPlayingActionEnd(PlayingAction action)
		{
			base.OnPlayingActionEnd(action);
			if (this.TacticalActor != null)
			{
				this.TacticalActor.TacticalNav.CancelNavigation();
			}
		}

		private IEnumerator<NextUpdate> Reposition(PlayingAction action)
		{
			TacticalAbilityTarget target = (TacticalAbilityTarget)action.Param;
			if (this.RepositionAbilityDef.PreparationActorEffectDef != null)
			{
				yield return Timing.Call(this.DoActionAnimation(true), null);
				EffectTarget effectTarget = new TacticalAbilityTarget(this.TacticalActorBase, AttackType.Regular).ToEffectTarget(null);
				Effect.Apply(this.Repo, this.RepositionAbilityDef.PreparationActorEffectDef, effectTarget, this.TacticalActorBase);
				yield return Timing.Call(this.WaitForActionAnimationEnd(), null);
			}
			TacticalView levelView = this.TacticalActor.TacticalLevel.View;
			TacticalFaction viewerFaction = levelView.ViewerFaction;
			// Actors revealed before the move are stored, so that after it only the newly revealed
			// ones are passed to ShowUncoveredActors.
			HashSet<TacticalActorBase> oldVisibleActors = new HashSet<TacticalActorBase>(viewerFaction.Vision.GetKnownActors(PhoenixPoint.Tactical.Levels.KnownState.Revealed, PhoenixPoint.Common.Core.FactionRelation.All, false));
			this.TacticalActor.TacticalNav.Navigate(target.PositionToApply, this.GetNavSettings());
			yield return Timing.Call(this.TacticalActor.TacticalNav.WaitUntilFinished(), null);
			List<TacticalActorBase> newVisibleActors = (from ac in viewerFaction.Vision.GetKnownActors(PhoenixPoint.Tactical.Levels.KnownState.Revealed, PhoenixPoint.Common.Core.FactionRelation.All, false)
			where !oldVisibleActors.Contains(ac)
			select ac).ToList<TacticalActorBase>();
			yield return Timing.Call(levelView.ShowUncoveredActors(newVisibleActors), null);
			yield break;
		}

		/// <summary>
		/// A target needs a standable spot and a complete path, built with the same navigation
		/// settings used to move. Its length must be within MaxMoveRange, allowing a 1e-5
		/// tolerance.
		/// </summary>
		private bool CanRepositionTo(Vector3 target)
		{
			if (!this.TacticalActor.GetComponent<TacticalPerception>().CanStandAt(target, null))
			{
				return false;
			}
			TacticalPathRequest tacticalPathRequest = this.TacticalActor.TacticalNav.CreatePathRequest() as TacticalPathRequest;
			tacticalPathRequest.NavigationSettings = this.GetNavSettings();
			tacticalPathRequest.Src = this.TacticalActor.Pos;
			tacticalPathRequest.Dst = target;
			tacticalPathRequest.Calculate();
			return tacticalPathRequest.Status == PathStatus.Complete && Utl.LesserThanOrEqualTo(tacticalPathRequest.Length, this.MaxMoveRange, 1E-05f);
		}

		/// <summary>
		/// Whether the move costs action points and the perception range override both come from
		/// the def, and the move triggers overwatch.
		/// </summary>
		private NavigationSettings GetNavSettings()
		{
			return new NavigationSettings
			{
				CostsAPToActor = this.RepositionAbilityDef.NavigationCostsAP,
				SkipUncarveOnStart = false,
				UpdateNavigationPerceptionRange = true,
				OverrideNavigationPerceptionRange = this.RepositionAbilityDef.PerceptionRange,
				TriggerOverwatch = true
			};
		}
	}
}
