/*
 * A tactical ability that lets an actor switch on a console structure. Targets are produced
 * lazily: none if the actor lacks the def's required items, otherwise every living structural
 * target that carries the active-console status, does not yet carry the activated status, has a
 * zone collider holding the source position and can be seen from there. Activating plays an action
 * coroutine that may turn the actor toward the target, starts the animation, applies the activated
 * status to the console and sometimes a status to the actor, then waits for the animation to end.
 * Both statuses come from the viewing faction's first console objective when it has one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// Activates a console the actor stands inside, once, when all required items are carried.
    /// </summary>
    public class InteractWithObjectAbility : TacticalAbility, IObjectiveAbility
	{
		public InteractWithObjectAbilityDef InteractWithObjectAbilityDef
		{
			get
			{
				return this.BaseDef as InteractWithObjectAbilityDef;
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return this.GetTargets().Any<TacticalAbilityTarget>();
			}
		}

		public override bool ShouldDisplay
		{
			get
			{
				return this.HasValidTargets;
			}
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			// InteractCrt gets this same parameter back as action.Param and treats it as the
			// target to face and activate.
			this.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.InteractCrt), parameter);
		}

		public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
		{
			// Normal queries keep the range checks on: the source position must lie inside the
			// console's zone collider and the console must be visible from that position.
			return this.GetInteractableObjectTargets(targetData, sourceActor, sourcePosition, false);
		}

		/// <summary>
		/// With ignoreRange the zone containment and line-of-sight checks are skipped; the
		/// objective-position query uses this to list every console still waiting.
		/// </summary>
		private IEnumerable<TacticalAbilityTarget> GetInteractableObjectTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition, bool ignoreRange)
		{
			// A missing item ends the query before any console is examined, so nothing is yielded,
			// and this holds for the objective-position query too.
			if (!this.ActorHasRequiredItems(sourceActor))
			{
				yield break;
			}
			// The map comes from this ability's own actor, not from sourceActor. Even with
			// ignoreRange a console needs at least one collider tagged InteractableZoneCollider;
			// with range on, a source position inside any one of them is enough.
			foreach (StructuralTarget structuralTarget in from x in this.TacticalActorBase.Map.GetActors<StructuralTarget>(null)
														  where x.IsAlive
														  select x)
			{
				// A console qualifies while it has the active status and lacks the activated one;
				// activating it removes it from later queries.
				if (structuralTarget.Status.HasStatus(this.InteractWithObjectAbilityDef.ActiveInteractableConsoleStatusDef) && structuralTarget.Status.GetStatus<Status>(this.GetActivatedConsoleStatusDef()) == null && structuralTarget.GetColliders().Any((Collider x) => x.CompareTag("InteractableZoneCollider") && (ignoreRange || x.bounds.Contains(sourcePosition))) && (ignoreRange || TacticalFactionVision.CheckVisibleLineBetweenActors(this.TacticalActor, sourcePosition, structuralTarget, false, null, 1f)))
				{
					yield return new TacticalAbilityTarget(structuralTarget, AttackType.Regular);
				}
			}
		}

		/// <summary>
		/// A console objective in the viewing faction overrides the def's activated status.
		/// </summary>
		private StatusDef GetActivatedConsoleStatusDef()
		{
			// Reads the objectives of the level view's viewer faction, not those of the acting
			// actor's faction, and only the first console objective found; with none, the def's
			// status applies.
			ActivateConsoleFactionObjective activateConsoleFactionObjective = this.TacticalActor.TacticalLevel.View.ViewerFaction.Objectives.OfType<ActivateConsoleFactionObjective>().FirstOrDefault<ActivateConsoleFactionObjective>();
			if (activateConsoleFactionObjective != null)
			{
				return activateConsoleFactionObjective.ActivatedInteractableStatusDef;
			}
			return this.InteractWithObjectAbilityDef.ActivatedConsoleStatusDef;
		}

		private StatusDef GetStatusToApplyOnActor()
		{
			// Same objective lookup; with no console objective it returns null and the actor gets
			// no status.
			ActivateConsoleFactionObjective activateConsoleFactionObjective = this.TacticalActor.TacticalLevel.View.ViewerFaction.Objectives.OfType<ActivateConsoleFactionObjective>().FirstOrDefault<ActivateConsoleFactionObjective>();
			if (activateConsoleFactionObjective != null)
			{
				return activateConsoleFactionObjective.ActorActivatedConsoleStatusDef;
			}
			return null;
		}

		/// <summary>
		/// An empty requirement list always passes. Inventory items and equipped items both count.
		/// </summary>
		private bool ActorHasRequiredItems(TacticalActorBase actor)
		{
			if (this.InteractWithObjectAbilityDef.RequiredItemDefs.Length == 0)
			{
				return true;
			}
			IEnumerable<Item> ownedItems = actor.Inventory.Items;
			TacticalActor tacticalActor = actor as TacticalActor;
			if (tacticalActor != null)
			{
				// Only a TacticalActor adds its equipment; other actors are checked on inventory
				// alone. Items are compared by ItemDef, so any item of a required def counts.
				ownedItems = ownedItems.Concat(tacticalActor.Equipments.Equipments);
			}
			return Global.ContainsSubset<ItemDef>(from x in ownedItems
												  select x.ItemDef, this.InteractWithObjectAbilityDef.RequiredItemDefs, false, null);
		}

		/// <summary>
		/// Expects a target built by the query above, which always wraps a StructuralTarget; the
		/// console gets its status before the actor gets one.
		/// </summary>
		private void ActivateTarget(TacticalAbilityTarget target)
		{
			(target.Actor as StructuralTarget).Status.ApplyStatus(this.GetActivatedConsoleStatusDef(), null, null);
			if (this.GetStatusToApplyOnActor() != null)
			{
				this.TacticalActor.Status.ApplyStatus(this.GetStatusToApplyOnActor(), null, null);
			}
		}

		private IEnumerator<NextUpdate> InteractCrt(PlayingAction action)
		{
			// Param is whatever was passed to Activate; here it is read only for facing, and it is
			// cast again for activation.
			TacticalAbilityTarget target = action.Param as TacticalAbilityTarget;
			if (this.InteractWithObjectAbilityDef.FaceTarget)
			{
				// Turns along the normalized offset from the actor's position to the target's
				// actor or working position.
				IEnumerator<NextUpdate> enumerator = this.TacticalActor.TacticalNav.Face((target.GetActorOrWorkingPosition() - this.TacticalActor.Pos).normalized, false);
				yield return Timing.Call(enumerator, null);
			}
			yield return Timing.Call(this.DoActionAnimation(true), null);
			// Applied between animation start and end, so the console switches mid-animation.
			this.ActivateTarget(action.Param as TacticalAbilityTarget);
			yield return Timing.Call(this.WaitForActionAnimationEnd(), null);
			yield break;
		}

		public IEnumerable<Vector3> GetObjectiveMovementPositions()
		{
			// With ignoreRange every waiting console on the map counts wherever the actor stands,
			// though the required items still apply. Each console's interactable positions are
			// flattened into one sequence, so two consoles with three positions each give six.
			return from ot in this.GetInteractableObjectTargets(this.OriginTargetData, this.TacticalActor, this.TacticalActor.Pos, true)
				   from p in (ot.Actor as StructuralTarget).GetInteractablePositions("InteractableZoneCollider")
				   select p;
		}
	}
}
