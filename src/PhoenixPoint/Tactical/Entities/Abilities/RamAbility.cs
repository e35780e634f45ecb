/*
 * Drives a unit straight ahead along a traced floor path and deals damage to whatever its
 * demolition component reports hitting, until a force budget runs out. Activate refreshes the nav
 * area used for floor casts and starts the Ram coroutine. Ram resets the per-run state, builds the
 * path, subscribes DamageableDemolition to the component's event, navigates, and then restores the
 * component and the nav-mesh carving setting. Each hit lowers _currentForce by the toughness and
 * health of what was struck. If the force is spent or the unit is blocked, the ram stops and may
 * snap the unit back to a fallback cell. Costs are charged only when the playing action ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Levels.Nav;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils;
using Base.Utils.Maths;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class RamAbility : TacticalAbility
	{
		public RamAbilityDef RamAbilityDef
		{
			get { return this.Def<RamAbilityDef>(); }
		}

		/// <summary>
		/// Remaining ram budget for one Ram run. It starts at RamForce and is lowered in
		/// GetActorDamageables and DamageableDemolition; at zero or below, the ram is disabled and
		/// navigation is cancelled.
		/// </summary>
		private float _currentForce;

		/// <summary>
		/// Cell the unit is moved to after a blocked ram ends in a cancelled navigation. Ram resets
		/// it to null, so it only holds a value when the current run hit something blocking.
		/// </summary>
		private Vector3? _fallbackPosition;

		/// <summary>
		/// Any target is accepted; Ram works out its own direction from the target position or the
		/// unit's facing.
		/// </summary>
		public override bool HasValidTargets
		{
			get { return true; }
		}

        /// <summary>
        /// Settings for the ram move, configured in AbilityAdded; Ram replaces OverridePath on
        /// every run.
        /// </summary>
        private NavigationSettings _ramNavSettings = new NavigationSettings();            
        
        /// <summary>
        /// Nav areas whose layers the floor casts in Ram test against; refreshed on each Activate.
        /// </summary>
        private NavAreas _ramArea;
            
        public TacticalDemolitionComponent TacticalDemolition { get; private set; }

        /// <summary>
        /// A unit without a TacticalDemolitionComponent has this ability removed, because every ram
        /// step depends on that component.
        /// </summary>
        public override void AbilityAdded()
		{
			base.AbilityAdded();

			this.TacticalDemolition = this.TacticalActor.GetComponent<TacticalDemolitionComponent>();
			if (this.TacticalDemolition == null)
			{
				Debug.LogError(this.RamAbilityDef.name + ": " + this.TacticalActor.name + " does not have a collision component, but has a ram ability!");
				this.TacticalActor.RemoveAbility(this);
			}
			this._ramNavSettings.SetPathProcessors(new TacticalPathProcessor[]
			{
				new RamPathProcessor()
			});
            // The final processor list is a RamPathProcessor followed by a SprintPathProcessor
            // built with StopReason.All.
            _ramNavSettings.SetPathProcessors(new TacticalPathProcessor[]
            {
                new RamPathProcessor(),
                new SprintPathProcessor(StopReason.All)
			});
			this._ramNavSettings.OverrideNavigationPerceptionRange = 0.1f;
			this._ramNavSettings.AccountForInplaceTurns = true;
			this._ramNavSettings.WaitForBeingOverwatchTarget = false;
			this._ramNavSettings.TriggerOverwatch = true;
		}

		/// <summary>
		/// Finds the walkability entry whose agent name equals RamWalkabilityAgentName by ordinal
		/// comparison. If no entry matches, it uses the unit's own nav areas.
		/// </summary>
		private void UpdateRamWalkabilityAreas()
		{
			NavWalkabilityData navWalkabilityData = this.TacticalActor.Map.AgentWalkability.Find((NavWalkabilityData w) => w.NavAgentName.Equals(this.RamAbilityDef.RamWalkabilityAgentName, StringComparison.Ordinal));
			this._ramArea = ((navWalkabilityData != null) ? navWalkabilityData.WalkableNavArea : this.TacticalActor.TacticalNav.NavAreas);
		}

		/// <summary>
		/// Event handler that runs while the ram is active. It applies one combined damage pass to
		/// everything hit, decides whether the unit is blocked and where it should fall back to,
		/// and then lowers the force. When UseWeightAsDamageValue is set, damage is carry weight
		/// times WeightDamageMultiplier; for example, weight 40 at 0.5 gives 20.
		/// </summary>
		private void DamageableDemolition(IEnumerable<IDamageable> damageables)
		{
			Dictionary<TacticalActorBase, List<ItemSlot>> actorDamageables = this.GetActorDamageables(damageables);
			// Sum of the targets' health before damage. It is compared with remainingHealth to
			// find how much health was destroyed.
			float health = 0f;
			float damageAmount = (this.RamAbilityDef.UseWeightAsDamageValue ? ((float)this.TacticalActor.CharacterStats.CarryWeight * this.RamAbilityDef.WeightDamageMultiplier) : this.RamAbilityDef.DamageEffect.GenerateDamageAmount());
			DamageAccumulation damageAccumulation = new DamageAccumulation(this.RamAbilityDef.DamageEffect, this, damageAmount);
			foreach (KeyValuePair<TacticalActorBase, List<ItemSlot>> actorSlots in actorDamageables)
			{
				health += (float)actorSlots.Key.GetHealth();
				// A structural target takes the hit as a whole, and its slot list is empty. Any
				// other actor takes it on one slot only.
				if (actorSlots.Key is StructuralTarget)
				{
					damageAccumulation.AddTarget(actorSlots.Key, this.TacticalActor.Pos, this.TacticalActor.transform.forward * this.RamAbilityDef.SoldierImpactForce, CastHit.Empty, null);
				}
				else
				{
					// For a non-structural actor, the chosen slot is the one whose aim point is
					// nearest the rammer's aim point, compared by squared distance.
					ItemSlot nearestSlot = null;
					float nearestSqrDistance = float.PositiveInfinity;
					// The first slot is taken with its distance recorded, so it is compared
					// against the slots after it.
					foreach (ItemSlot slot in actorSlots.Value)
					{
						if (nearestSlot == null)
						{
							nearestSlot = slot;
							nearestSqrDistance = (slot.GetAimPoint().position - this.TacticalActor.GetAimPoint().position).sqrMagnitude;
						}
						else
						{
							float slotSqrDistance = (slot.GetAimPoint().position - this.TacticalActor.GetAimPoint().position).sqrMagnitude;
							if (slotSqrDistance < nearestSqrDistance)
							{
								nearestSlot = slot;
								nearestSqrDistance = slotSqrDistance;
							}
						}
					}
					damageAccumulation.AddTarget(nearestSlot, this.TacticalActor.Pos, this.TacticalActor.transform.forward * this.RamAbilityDef.SoldierImpactForce, CastHit.Empty, null);
				}
			}
			// Damage is applied before the second loop, so the health read there already reflects
			// this hit.
			damageAccumulation.ApplyAddedDamage();
			float remainingHealth = 0f;
			bool needsFallback = false;
			bool isBlocked = false;
			Vector3 actorCell = TacticalMap.SnapXZToGrid(this.TacticalActor.Pos);
			// Both radii are clamped to at least 0.5 for the overlap test below.
			float actorRadius = Mathf.Max(this.TacticalActor.TacticalNav.AgentNavSettings.AgentRadius, 0.5f);
			foreach (KeyValuePair<TacticalActorBase, List<ItemSlot>> actorSlots in actorDamageables)
			{
				TacticalActorBase targetActor = actorSlots.Key;
				remainingHealth += (float)targetActor.GetHealth();
				float targetRadius = Mathf.Max(targetActor.NavigationComponent.AgentNavSettings.AgentRadius, 0.5f);
				// isBlocked stays true once any target's radius is at least the rammer's, so later
				// targets in the loop are also tested for overlap. For example, rammer radius 0.5
				// and target radius 1.0 gives blocked, and an overlap when the target is under 1.5
				// from the rammer's cell.
				isBlocked = isBlocked || Utl.GreaterThanOrEqualTo(targetRadius, actorRadius, 0.00001f);
				if (isBlocked)
				{
					if ((targetActor.Pos - actorCell).magnitude < actorRadius + targetRadius)
					{
						needsFallback = true;
						this._fallbackPosition = new Vector3?(TacticalMap.SnapXZToGrid(actorCell - this.TacticalActor.transform.forward));
						Debug.Log(string.Concat(new string[]
						{
							"Ram Ability: ",
							this.TacticalActor.name,
							"@",
							actorCell.ToString("F1"),
							" will clip  with ",
							targetActor.name,
							"@",
							targetActor.Pos.ToString("F1"),
							"! Falling back to ",
							(this._fallbackPosition != null) ? this._fallbackPosition.Value.ToString("F1") : null,
							"."
						}));
					}
				}
			}
			// With no blocking actor, a Breakable that has an OptionalReplacementPrefab also
			// blocks the unit and forces a fallback.
			if (!isBlocked)
			{
				foreach (IDamageable damageable in damageables)
				{
					if (damageable is Breakable && (damageable as Breakable).OptionalReplacementPrefab)
					{
						isBlocked = true;
						needsFallback = true;
						break;
					}
				}
			}
			// The fallback is one unit behind the rammer's cell. If the unit cannot stand there,
			// it is one more unit back, and there is no further check.
			if (needsFallback)
			{
				this._fallbackPosition = new Vector3?(TacticalMap.SnapXZToGrid(actorCell - this.TacticalActor.transform.forward));
				if (!this.TacticalActor.TacticalPerception.CanStandAt(this._fallbackPosition.Value, null))
				{
					this._fallbackPosition = new Vector3?(TacticalMap.SnapXZToGrid(this._fallbackPosition.Value - this.TacticalActor.transform.forward));
				}
			}
			// If any hit actor still has health, or the unit is blocked, the whole force is spent.
			// Otherwise the force drops by the health destroyed; for example, force 10 with 6
			// health killed leaves 4.
			this._currentForce -= (((remainingHealth != 0f) | isBlocked) ? this._currentForce : (health - remainingHealth));
			// When force runs out here, DisableRam has already run, so Ram sees a cancelled
			// navigation with no force left and skips its own DisableRam.
			if (this._currentForce <= 0f)
			{
				this.DisableRam();
				this.TacticalActor.TacticalNav.ForceCancelWhenPossible();
			}
		}

		/// <summary>
		/// Groups hit damageables by owning actor. As a side effect, it lowers _currentForce by the
		/// toughness of each IDamagableObject and by the health of each structural target. A
		/// structural target hit through several damageables is counted and charged once; item
		/// slots of the same actor are collected into one list.
		/// </summary>
		private Dictionary<TacticalActorBase, List<ItemSlot>> GetActorDamageables(IEnumerable<IDamageable> damageables)
		{
			Dictionary<TacticalActorBase, List<ItemSlot>> slotsByActor = new Dictionary<TacticalActorBase, List<ItemSlot>>();
			foreach (IDamageable damageable in damageables)
			{
				IDamagableObject damagableObject = damageable as IDamagableObject;
				if (damagableObject != null)
				{
					this._currentForce -= damagableObject.GetToughness();
				}
				if (damageable.GetDamageableType() == DamagebleType.Object)
				{
					StructuralTargetRootObjectDamageReceiver structuralTargetRootObjectDamageReceiver = damageable.GetDamageReceiverForHit(this.TacticalActor.Pos, this.TacticalActor.transform.forward) as StructuralTargetRootObjectDamageReceiver;
					if (structuralTargetRootObjectDamageReceiver != null)
					{
						if (slotsByActor.ContainsKey(structuralTargetRootObjectDamageReceiver.StructuralTarget))
						{
							continue;
						}
						this._currentForce -= (float)structuralTargetRootObjectDamageReceiver.StructuralTarget.Health;
						slotsByActor.Add(structuralTargetRootObjectDamageReceiver.StructuralTarget, new List<ItemSlot>());
						continue;
					}
				}
				ItemSlot itemSlot = damageable.GetDamageReceiverForHit(this.TacticalActor.Pos, this.TacticalActor.transform.forward) as ItemSlot;
				TacticalActorBase ownerActor = ((itemSlot != null) ? itemSlot.OwnerItem.TacticalActorBase : null);
				// Keeps only slots whose owning actor exists and is alive; the other slots are
				// dropped.
				if (itemSlot != null && ((ownerActor != null) ? new bool?(ownerActor.IsAlive) : null) == true)
				{
					if (!slotsByActor.ContainsKey(ownerActor))
					{
						slotsByActor.Add(ownerActor, new List<ItemSlot>());
					}
					slotsByActor[ownerActor].Add(itemSlot);
				}
			}
			return slotsByActor;
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			// The walkability lookup must run first, because Ram's floor casts read _ramArea.
			this.UpdateRamWalkabilityAreas();
			this.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.Ram), parameter);
		}

		/// <summary>
		/// Coroutine for one ram. It faces the direction, enables demolition, traces the path,
		/// navigates, handles the forward hit and fallback, and then restores the component and
		/// carving setting.
		/// </summary>
		protected virtual IEnumerator<NextUpdate> Ram(PlayingAction action)
		{
			this._fallbackPosition = null;
			this._currentForce = this.RamAbilityDef.RamForce;
			TacticalAbilityTarget tacticalAbilityTarget = action.Param as TacticalAbilityTarget;
			// The unit heads toward PositionToApply unless that point is within 0.3 of the unit,
			// in which case it keeps its current facing.
			Vector3 direction = ((!Utl.Equals(tacticalAbilityTarget.PositionToApply, this.TacticalActor.Pos, 0.3f)) ? (tacticalAbilityTarget.PositionToApply - this.TacticalActor.Pos).normalized : this.TacticalActor.transform.forward);
			TacticalMap map = this.TacticalActor.Map;
			Vector3 flippedNavNormal = -map.GetNavNormalAt(this.TacticalActor.Pos, this.TacticalActor.TacticalNav.NavAreas);
			// The flat direction is tilted to follow the surface, using the negated nav normal
			// under the unit.
			direction = Utl.Get3dDirectionForSurface(Utl.GetYFlatDirection(direction), flippedNavNormal);
			yield return this.Timing.Call(this.TacticalActor.TacticalNav.FaceIn3d(direction, true, false, flippedNavNormal), null);
			if (!this.TacticalDemolition.TacticalDemolitionComponentDef.AlwaysEnabled)
			{
				this.TacticalDemolition.SetEnabled(true);
			}
			this.TacticalDemolition.UpdateDestructionLayers(true, new UnityLayer[]
			{
				UnityLayers.Characters,
				UnityLayers.WallsHumanoid,
				UnityLayers.WallsMedMonster,
				UnityLayers.WallsBigMonster
			});
			// This subscription is removed in DisableRam, either when force runs out or after
			// navigation ends.
			this.TacticalDemolition.DamageableDemolitionEvent += this.DamageableDemolition;
			LayerMask layerMask = map.LayersForNavAreas(this._ramArea);
			Vector3 stepDirection = direction;
			Vector3 pos = this.TacticalActor.Pos;
			List<Vector3> path = new List<Vector3>();
			path.Add(pos);
			int pathLength = 1;
			// Traces the path in 1-unit steps up to MaxMoveRange. Each step casts for the floor
			// from 2.1 above the point one unit ahead. The trace stops on a failed cast, a step
			// longer than 1.5 (squared 2.25), or a slope over AgentMaxSlope, where 57.29578
			// converts radians to degrees. With a range of 5, up to 5 steps and 6 points are
			// traced.
			for (float travelled = 0.01f; travelled < this.TacticalActor.MaxMoveRange; travelled += 1f)
			{
				CastResult castResult = map.CastFirstFloorAt(pos + Vector3.up * 2.1f + stepDirection * 1f, layerMask, null);
				Vector3 stepOffset = castResult.Point - pos;
				Vector3 yflatDirection = Utl.GetYFlatDirection(stepOffset);
				float slopeCos = Vector3.Dot(stepOffset.normalized, yflatDirection);
				bool tooSteep = Mathf.Abs(57.29578f * Mathf.Acos(slopeCos)) > this.TacticalActor.TacticalNav.AgentNavSettings.AgentMaxSlope;
				if ((!castResult.HitIsValid || stepOffset.sqrMagnitude > 2.25f) || tooSteep)
				{
					// On a stop, the path is shortened by the agent radius truncated to an
					// integer, but never below one point. For example, 6 points with radius 1.2
					// keeps 5.
					pathLength = Mathf.Max(1, path.Count - (int)this.TacticalActor.TacticalNav.AgentNavSettings.AgentRadius);
					break;
				}
				stepDirection = Utl.Get3dDirectionForSurface(Utl.GetYFlatDirection(stepDirection), castResult.Normal);
				pos = castResult.Point;
				path.Add(pos);
				pathLength++;
			}
			// The last kept point is snapped to the grid. The loop below then steps back until the
			// unit can stand there, ending at the first point if needed.
			path[pathLength - 1] = TacticalMap.SnapXZToGrid(path[pathLength - 1] + Vector3.up * 0.01f);
			while (!this.TacticalActor.TacticalPerception.CanStandAt(path[pathLength - 1], null) && pathLength > 1)
			{
				pathLength--;
				path[pathLength - 1] = TacticalMap.SnapXZToGrid(path[pathLength - 1] + Vector3.up * 0.01f);
			}
			Vector3 destination = path[pathLength - 1];
			this._ramNavSettings.OverridePath = path.Take(pathLength).ToList<Vector3>();
            // Nav-mesh carving is switched off for the ram, and the previous value is restored at
            // the very end.
            bool tempShouldCarveNavMesh = this.TacticalActor.TacticalNav.ShouldCarveNavMesh;
			this.TacticalActor.TacticalNav.SetShouldCarveNavMesh(false);
			bool isZeroLength = Utl.Equals(destination, this.TacticalActor.Pos, 0.00001f);
			this.TacticalActor.TacticalNav.Navigate(destination, this._ramNavSettings);
			// The lock is created over every actor on the map and is disposed once the move and
			// any fallback are done.
			using (MultiForceTargetableLock multiForceTargetableLock = new MultiForceTargetableLock(this.TacticalActorBase.Map.GetActors<TacticalActorBase>(null)))
			{
				// A forward hit half a unit ahead is triggered for a zero-length ram, or, when
				// ForwardHitOnNavigationEnd is set, when navigation stopped for a reason other
				// than None or NavigationCanceled.
				if (isZeroLength || this.RamAbilityDef.ForwardHitOnNavigationEnd)
				{
					yield return this.Timing.Call(this.WaitForActionAnimationEnd(), null);
					StopReason stopReason = this.TacticalActor.TacticalNav.StopReason;
					if ((stopReason != StopReason.None && stopReason != StopReason.NavigationCanceled) || isZeroLength)
					{
						this.TacticalDemolition.TriggerActorMoved(this.TacticalActor, this.TacticalActor.Pos + this.TacticalActor.transform.forward * 0.5f, this.TacticalActor.Rot);
					}
				}
				yield return this.Timing.Call(this.TacticalActor.TacticalNav.WaitUntilFinished(), null);
				// A cancelled navigation with no force left means DamageableDemolition ran out of
				// force and already called DisableRam.
				if (this.TacticalActor.TacticalNav.StopReason != StopReason.NavigationCanceled || this._currentForce > 0f)
				{
					this.DisableRam();
				}
				else if (this._fallbackPosition != null)
				{
					// A fallback more than about 1.41 away (squared 2) is logged as an error but
					// still applied.
					Vector3 fallbackOffset = this._fallbackPosition.Value - this.TacticalActor.Pos;
					if (fallbackOffset.sqrMagnitude > 2f)
					{
						Debug.LogError(string.Concat(new string[]
						{
							"Ram Ability: Suspiciously distant fallback to ",
							(this._fallbackPosition != null) ? this._fallbackPosition.Value.ToString("F1") : null,
							" from ",
							this.TacticalActor.Pos.ToString("F1"),
							"."
						}));
					}
					else
					{
						Debug.Log(string.Concat(new string[]
						{
							"Ram Ability: Fallback to ",
							(this._fallbackPosition != null) ? this._fallbackPosition.Value.ToString("F1") : null,
							" from ",
							this.TacticalActor.Pos.ToString("F1"),
							"."
						}));
					}
					this.TacticalActor.SetTransform(this._fallbackPosition.Value, this.TacticalActor.Rot);
				}
			}
			if (!this.TacticalDemolition.TacticalDemolitionComponentDef.AlwaysEnabled)
			{
				this.TacticalDemolition.SetEnabled(false);
			}
			// Waits until the camera director is idle before restoring the carving setting.
			while (this.TacticalActor.CameraDirector.Busy)
			{
				yield return NextUpdate.NextFrame;
			}
            //reset option
            this.TacticalActor.TacticalNav.SetShouldCarveNavMesh(tempShouldCarveNavMesh);
			yield break;
		}

		private bool IsNavigablePosition(Vector3 point)
		{
			// Tests whether a point is a valid nav-mesh position within _ramArea, using a 0.25
			// tolerance.
			return this.TacticalActor.TacticalNav.NavMeshMap.ValidPosition(point, this._ramArea, 0.25f, true);
		}

		/// <summary>
		/// Clears the destruction layers and unsubscribes the hit handler. It is reached either
		/// from DamageableDemolition or from the end of Ram.
		/// </summary>
		private void DisableRam()
		{
			this.TacticalDemolition.UpdateDestructionLayers(false, Array.Empty<UnityLayer>());
			this.TacticalDemolition.DamageableDemolitionEvent -= this.DamageableDemolition;
		}

		/// <summary>
		/// Costs are not taken at activation; OnPlayingActionEnd charges them once the ram has
		/// played out.
		/// </summary>
		protected override void ApplyCosts(object parameter)
		{
		}

		protected override void OnPlayingActionEnd(PlayingAction action)
		{
			base.OnPlayingActionEnd(action);
			base.ApplyCosts(true);
		}
	}
}
