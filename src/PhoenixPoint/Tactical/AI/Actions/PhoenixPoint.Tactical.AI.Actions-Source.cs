/*
 * Tactical AI actions that turn a target chosen and scored by the AI into ability executions, run
 * as coroutines that yield while each ability plays out. Most actions first move the actor to the
 * position stored in the TacAITarget, then check the position again because the move can stop
 * short, and only then use their main ability; a failed check is logged and the action ends. Most
 * action classes are paired with a def class that DefTarget links to it and that can be created
 * from the Unity asset menu. The Yuggoth action picks between two abilities named in its def,
 * based on stack counts of a status on the reachable targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.AI.Considerations;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Actions
{
	/// <summary>
	/// Heals either the acting actor itself, where it stands, or another actor after moving to the
	/// target position.
	/// </summary>
	public class AIActionMoveAndHeal : AIAction
	{
		public AIActionMoveAndHealDef AIActionMoveAndHealDef
		{
			get
			{
				return BaseDef as AIActionMoveAndHealDef;
			}
		}

		public override IEnumerator<NextUpdate> Execute(AIScoredTarget scoredTarget)
		{
			TacticalActorBase tacActor = scoredTarget.Actor as TacticalActorBase;
			TacAITarget tacTarget = scoredTarget.Target as TacAITarget;
			// The heal ability is fetched and checked before any movement, so the actor never
			// walks toward a patient it cannot heal.
			HealAbility healAbility = tacActor.GetAbilities<HealAbility>().FirstOrDefault<HealAbility>();
			if (healAbility == null)
			{
				Debug.LogError("Can't execute heal ability. Ability is null. ");
				yield break;
			}
			// The filter makes IsEnabled ignore the "no valid targets" and "equipment not
			// selected" states; any other disabled state ends the action here.
			if (!healAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsAndEquipmentNotSelected))
			{
				Debug.Log("Can't execute " + healAbility.AbilityDef.name + ". Not enabled");
				yield break;
			}
			// Self-heal: the target position is ignored and no move happens.
			if (tacTarget.Actor == tacActor)
			{
				TacticalAbilityTarget target = new TacticalAbilityTarget
				{
					Actor = tacActor
				};
				yield return healAbility.ExecuteAndWait(target);
				yield break;
			}
			if (!tacActor.IsOnPosition(tacTarget.Pos, 0f))
			{
				// A move ability carried by the target is used first; the actor's own MoveAbility
				// is only the fallback when the target has none or it is not a TacticalAbility.
				TacticalAbility moveAbility = (tacTarget.MoveAbility as TacticalAbility) ?? tacActor.GetAbility<MoveAbility>();
				TacticalAbilityTarget moveTarget = new TacticalAbilityTarget(tacTarget.Pos);
				yield return moveAbility.ExecuteAndWait(moveTarget);
			}
			// Position is checked again after the move, because the move can end before the
			// destination is reached.
			if (tacActor.IsOnPosition(tacTarget.Pos, 0f))
			{
				// The patient may have died while the healer was moving, so this is checked before
				// healing.
				if (tacTarget.Actor.IsDead)
				{
					Debug.Log(string.Format("Can't execute {0}. The target actor '{1}' is dead. He was probably killed during overwatch", healAbility.AbilityDef.name, tacTarget.Actor));
				}
				else
				{
					TacticalAbilityTarget healTarget = new TacticalAbilityTarget
					{
						Actor = tacTarget.Actor
					};
					yield return healAbility.ExecuteAndWait(healTarget);
				}
			}
			else
			{
				Debug.Log(string.Format("Can't execute {0}. Invalid position: 'ActorPos={1} | TargetPos={2}'. The actor was probably interrupted during movement.", healAbility.AbilityDef.name, tacActor.Pos, tacTarget.Pos));
			}
			yield break;
		}
	}

	[DefTarget(typeof(AIActionMoveAndHeal))]
	[CreateAssetMenu(fileName = "MoveAndHeal_AIActionDef", menuName = "Defs/AI/Actions/MoveAndHeal_AIActionDef")]
	public class AIActionMoveAndHealDef : AIActionDef
	{
	}

	/// <summary>
	/// Moves to the target position, then casts mind control on the target.
	/// </summary>
	public class AIActionMoveAndMindControl : AIAction
	{
		public AIActionMoveAndMindControlDef Def
		{
			get
			{
				return this.BaseDef as AIActionMoveAndMindControlDef;
			}
		}

		public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
		{
			TacticalActor tacActor = aiTarget.Actor as TacticalActor;
			TacAITarget tacTarget = aiTarget.Target as TacAITarget;
			if (!tacActor.IsOnPosition(tacTarget.Pos, 0f))
			{
				TacticalAbility moveAbility = (tacTarget.MoveAbility as TacticalAbility) ?? tacActor.GetAbility<MoveAbility>();
				TacticalAbilityTarget target = new TacticalAbilityTarget(tacTarget.Pos);
				yield return moveAbility.ExecuteAndWait(target);
			}
			MindControlAbility mindControlAbility = tacActor.GetAbility<MindControlAbility>();
			if (tacActor.IsOnPosition(tacTarget.Pos, 0f))
			{
				// IsEnabled with no filter means any disabled state skips the cast, unlike the
				// filtered check in the heal action.
				if (mindControlAbility.IsEnabled(null))
				{
					yield return mindControlAbility.ExecuteAndWait(tacTarget.ToAbilityTarget());
				}
				else
				{
					Debug.Log("Can't execute " + mindControlAbility.MindControlAbilityDef.name + ". It's not enabled");
				}
			}
			else
			{
				Debug.Log(string.Format("Can't execute {0}. Invalid position: 'ActorPos={1} | TargetPos={2}'", mindControlAbility.MindControlAbilityDef.name, tacActor.Pos, tacTarget.Pos));
			}
			yield break;
		}
	}

	[DefTarget(typeof(AIActionMoveAndMindControl))]
	[CreateAssetMenu(fileName = "MoveAndMindControl_AIActionDef", menuName = "Defs/AI/Actions/MoveAndMindControl_AIActionDef")]
	public class AIActionMoveAndMindControlDef : AIActionDef
	{
	}

	/// <summary>
	/// Moves the actor to the target position, with extra error logging when the move stays on the
	/// same ground spot.
	/// </summary>
	public class AIActionMoveToPosition : AIAction
	{
		private AIActionMoveToPositionDef AIActionMoveToPositionDef
		{
			get
			{
				return this.BaseDef as AIActionMoveToPositionDef;
			}
		}

		public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
		{
			TacticalActor tacActor = aiTarget.Actor as TacticalActor;
			TacAITarget tacTarget = aiTarget.Target as TacAITarget;
			TacticalAbility moveAbility = (tacTarget.MoveAbility as TacticalAbility) ?? tacActor.GetAbility<MoveAbility>();
			// Already at the destination: nothing moves, but UsesThisTurn still goes up by one, so
			// the move counts as used this turn.
			if (tacActor.IsOnPosition(tacTarget.Pos, 0f))
			{
				int usesThisTurn = moveAbility.UsesThisTurn;
				moveAbility.UsesThisTurn = usesThisTurn + 1;
				yield break;
			}
			// Heights are zeroed so only ground-plane positions are compared, within 0.01. For
			// example, actor (3, 0, 5) and target (3, 2, 5) count as the same ground spot.
			Vector3 actorTempPos = tacActor.Pos.SetY(0f);
			Vector3 targetTempPos = tacTarget.Pos.SetY(0f);
			bool sameGroundPos = actorTempPos.Equals(targetTempPos, 0.01f);
			// This branch only writes diagnostics: a path is calculated between the two points and
			// logged as an error. The move below still runs afterward.
			if (sameGroundPos)
			{
				TacticalPathRequest pathRequest = tacActor.NavigationComponent.CreatePathRequest() as TacticalPathRequest;
				pathRequest.Src = tacActor.Pos;
				pathRequest.Dst = tacTarget.Pos;
				pathRequest.Calculate();
				// An incomplete path logs just its endpoints; a complete one logs every point
				// along the path.
				if (pathRequest.Status != PathStatus.Complete)
				{
					Debug.LogError(string.Format("Invalid path: Source={0} | Destination={1}", pathRequest.Src, pathRequest.Dst));
				}
				else
				{
					StringBuilder path = new StringBuilder();
					path.AppendLine("Trying to move to an invalid point maybe?\n\rPath Points:");
					foreach (PathPointInfo pathPointInfo in pathRequest.PointInfos)
					{
						path.AppendLine(pathPointInfo.Position.ToString());
					}
					Debug.LogError(path.ToString());
				}
			}
			yield return moveAbility.ExecuteAndWait(new TacticalAbilityTarget(tacTarget.Pos));
			yield break;
		}
	}

	[DefTarget(typeof(AIActionMoveToPosition))]
	[CreateAssetMenu(fileName = "MoveToPosition_AIActionDef", menuName = "Defs/AI/Actions/MoveToPosition_AIActionDef")]
	public class AIActionMoveToPositionDef : AIActionDef
	{
	}

	/// <summary>
	/// Moves to the target position, then sets an overwatch cone facing the target actor, using the
	/// weapon stored on the target.
	/// </summary>
	public class AIActionOverwatch : AIAction
	{
		public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
		{
			TacticalActor tacActor = aiTarget.Actor as TacticalActor;
			TacAITarget tacTarget = aiTarget.Target as TacAITarget;
			Weapon targetWeapon = (Weapon)tacTarget.Equipment;
			if (!tacActor.IsOnPosition(tacTarget.Pos, 0f))
			{
				// Unlike the other actions, this one always uses the actor's own MoveAbility and
				// ignores the target's MoveAbility.
				MoveAbility moveAbility = tacActor.GetAbility<MoveAbility>();
				TacticalAbilityTarget target = new TacticalAbilityTarget(tacTarget.Pos);
				yield return moveAbility.ExecuteAndWait(target);
			}
			// The overwatch ability is looked up for this specific weapon, so a weapon without one
			// gives null and only a log.
			OverwatchAbility overwatchAbility = tacActor.GetAbility<OverwatchAbility>(targetWeapon);
			if (tacActor.IsOnPosition(tacTarget.Pos, 0f) && overwatchAbility != null)
			{
				// The cone's aim point is the unit direction from actor to target actor, scaled by
				// the weapon's EffectiveRange and added to the actor position. For example, actor
				// at (0,0,0), target at (10,0,0) and range 20 give (20,0,0).
				Vector3 backTargetPoint = (tacTarget.Actor.Pos - tacActor.Pos).normalized * (float)targetWeapon.WeaponDef.EffectiveRange + tacActor.Pos;
				Cone cone = overwatchAbility.GetAbilityTargetCone(backTargetPoint, tacTarget.AngleInRadians, null);
				TacticalAbilityTarget overwatchTarget = new TacticalAbilityTarget
				{
					Cone = cone
				};
				yield return overwatchAbility.ExecuteAndWait(overwatchTarget);
			}
			else if (overwatchAbility == null)
			{
				Debug.Log("No overwatch ability!");
			}
			else if (!tacActor.IsOnPosition(tacTarget.Pos, 0f))
			{
				Debug.Log(string.Format("Can't execute {0}. Invalid position: 'ActorPos={1} | TargetPos={2}'. The actor was probably interrupted during movement.", overwatchAbility.AbilityDef.name, tacActor.Pos, tacTarget.Pos));
			}
			yield break;
		}
	}

	[DefTarget(typeof(AIActionOverwatch))]
	[CreateAssetMenu(fileName = "Overwatch_AIActionDef", menuName = "Defs/AI/Actions/Overwatch_AIActionDef")]
	public class AIActionOverwatchDef : AIActionDef
	{
	}

	public class AIActionReload : AIAction
	{
		public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
		{
			TacAITarget tacTarget = aiTarget.Target as TacAITarget;
			Weapon weapon = tacTarget.Equipment as Weapon;
			TacticalActor tacticalActor = aiTarget.Actor as TacticalActor;
			// First() requires the weapon def to list at least one ReloadAbilityDef; the first one
			// listed is the one used.
			ReloadAbilityDef reloadAbilityDef = weapon.WeaponDef.Abilities.OfType<ReloadAbilityDef>().First<ReloadAbilityDef>();
			// The current selection is saved here and put back on every exit path below.
			Equipment currentEquipment = tacticalActor.Equipments.SelectedEquipment;
			// The weapon is selected before the ability lookup and the IsEnabled check run.
			tacticalActor.Equipments.SetSelectedEquipment(weapon);
			// FirstOrDefault gives null when no reload ability matches both the def and this
			// weapon, and the null test below handles that.
			ReloadAbility reloadAbility = tacticalActor.GetAbilities<ReloadAbility>().FirstOrDefault((ReloadAbility x) => x.ReloadAbilityDef == reloadAbilityDef && x.GetSource<Weapon>() == weapon);
			if (reloadAbility == null || !reloadAbility.IsEnabled(null))
			{
				tacticalActor.Equipments.SetSelectedEquipment(currentEquipment);
				yield break;
			}
			// A reload ability with no current target ends the action without reloading.
			TacticalAbilityTarget abilityTargetStillEnabled = reloadAbility.GetTargets().FirstOrDefault<TacticalAbilityTarget>();
			if (abilityTargetStillEnabled == null)
			{
				tacticalActor.Equipments.SetSelectedEquipment(currentEquipment);
				yield break;
			}
			yield return reloadAbility.ExecuteAndWait(abilityTargetStillEnabled);
			// The earlier selection is restored only after the reload has finished.
			tacticalActor.Equipments.SetSelectedEquipment(currentEquipment);
			yield break;
		}
	}

	[DefTarget(typeof(AIActionReload))]
	[CreateAssetMenu(fileName = "Reload_AIActionDef", menuName = "Defs/AI/Actions/Reload_AIActionDef")]
	public class AIActionReloadDef : AIActionDef
	{
	}

	/// <summary>
	/// Chooses between a stack-adding ability and a panic ability, weighing the panic chance by the
	/// highest stack count among panic-able targets.
	/// </summary>
	public class AIActionYuggothAbility : AIAction
	{
		public AIActionYuggothAbilityDef Def
		{
			get
			{
				return this.BaseDef as AIActionYuggothAbilityDef;
			}
		}

		public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
		{
			TacticalActorBase tacticalActor = aiTarget.Actor as TacticalActorBase;
			// Order in AbilityDefs matters: index 0 is the stack ability, index 1 the panic
			// ability, so the def needs at least two entries.
			TacticalAbility damageStacks = tacticalActor.GetAbilityWithDef<TacticalAbility>(this.Def.AbilityDefs[0]);
			TacticalAbility inducePanic = tacticalActor.GetAbilityWithDef<TacticalAbility>(this.Def.AbilityDefs[1]);
			if (damageStacks == null || inducePanic == null)
			{
				throw new Exception(tacticalActor.name + " doesn't have all abilities in the list of abilities in the " + this.Def.name);
			}
			IEnumerable<TacticalAbilityTarget> canCastDamageStacksOnTargets = null;
			canCastDamageStacksOnTargets = damageStacks.GetTargetsAt(tacticalActor.Pos);
			IEnumerable<TacticalAbilityTarget> canCastPanicOnTargets = inducePanic.GetTargetsAt(tacticalActor.Pos);
			// Only targets whose actor is a TacticalActor are kept, since stacks are read from
			// that actor's status.
			canCastDamageStacksOnTargets = from t in canCastDamageStacksOnTargets
			where t.Actor != null && t.Actor is TacticalActor
			select t;
			// With no stack target in reach, EndTurnAbility is activated on the target's actor and
			// the action ends.
			if (!canCastDamageStacksOnTargets.Any<TacticalAbilityTarget>())
			{
				TacAITarget tacTarget = (TacAITarget)aiTarget.Target;
				tacTarget.Actor.ActivateAbility<EndTurnAbility>(tacTarget.ToAbilityTarget());
				yield break;
			}
			// minStacks covers every stack target, while maxStacks only counts targets that panic
			// can also reach. Example: A has 0 stacks and can be panicked, B has 2 and cannot, C
			// has 1 and can, giving min 0 and max 1.
			int minStacks = 999;
			int maxStacks = 0;
			foreach (TacticalAbilityTarget abilityTarget in canCastDamageStacksOnTargets)
			{
				TacticalActor targetActor = abilityTarget.Actor as TacticalActor;
				int targetActorStacks = 0;
				if (!(targetActor == null))
				{
					TacEffectStatus statusByName = targetActor.Status.GetStatusByName("YuggothianAttack") as TacEffectStatus;
					// The stack count is the "YuggothianAttack" status value cut to an int; no
					// status counts as 0.
					targetActorStacks = (int)((statusByName != null) ? statusByName.Value : 0f);
					bool canPanic = canCastPanicOnTargets.Contains(abilityTarget);
					if (targetActorStacks < minStacks)
					{
						minStacks = targetActorStacks;
					}
					if (targetActorStacks > maxStacks && canPanic)
					{
						maxStacks = targetActorStacks;
					}
				}
			}
			// The second pass gathers every tie at those extremes. In the example, the bottom list
			// is [A] and the top list is [C].
			List<TacticalAbilityTarget> bottomStacksTargetList = new List<TacticalAbilityTarget>();
			List<TacticalAbilityTarget> topStacksTargetList = new List<TacticalAbilityTarget>();
			foreach (TacticalAbilityTarget abilityTarget in canCastDamageStacksOnTargets)
			{
				TacticalActor targetActor = abilityTarget.Actor as TacticalActor;
				if (!(targetActor == null))
				{
					TacEffectStatus statusByName = targetActor.Status.GetStatusByName("YuggothianAttack") as TacEffectStatus;
					int targetActorStacks = (int)((statusByName != null) ? statusByName.Value : 0f);
					bool canPanic = canCastPanicOnTargets.Contains(abilityTarget);
					if (targetActorStacks == minStacks)
					{
						bottomStacksTargetList.Add(abilityTarget);
					}
					if (targetActorStacks == maxStacks && canPanic)
					{
						topStacksTargetList.Add(abilityTarget);
					}
				}
			}
			// The top list can be empty when no panic-able target exists, so panic is then never
			// chosen.
			bool canCastPanic = topStacksTargetList.Count != 0;
			// Ties are broken at random in both lists.
			TacticalAbilityTarget resultBottomTarget = UnityUtil.GetRandomElement<TacticalAbilityTarget>(bottomStacksTargetList, null);
			TacticalAbilityTarget resultTopTarget = null;
			if (canCastPanic)
			{
				resultTopTarget = UnityUtil.GetRandomElement<TacticalAbilityTarget>(topStacksTargetList, null);
			}
			// A 0–100 roll sets the panic chance by maxStacks: 0 gives never, 1 gives 30%, 2 gives
			// 50%, above 2 gives 70%. Otherwise stacks go on a lowest-stack target. For example,
			// max 2 with a roll of 42 panics the top target.
			float rand = UnityEngine.Random.Range(0f, 100f);
			if (maxStacks == 0)
			{
				yield return damageStacks.ExecuteAndWait(resultBottomTarget);
			}
			else if (maxStacks == 1)
			{
				if (rand <= 30f && canCastPanic)
				{
					yield return inducePanic.ExecuteAndWait(resultTopTarget);
				}
				else
				{
					yield return damageStacks.ExecuteAndWait(resultBottomTarget);
				}
			}
			else if (maxStacks == 2)
			{
				if (rand <= 50f && canCastPanic)
				{
					yield return inducePanic.ExecuteAndWait(resultTopTarget);
				}
				else
				{
					yield return damageStacks.ExecuteAndWait(resultBottomTarget);
				}
			}
			else if (maxStacks > 2)
			{
				if (rand <= 70f && canCastPanic)
				{
					yield return inducePanic.ExecuteAndWait(resultTopTarget);
				}
				else
				{
					yield return damageStacks.ExecuteAndWait(resultBottomTarget);
				}
			}
			yield break;
		}
	}

	[CreateAssetMenu(fileName = "YuggothAbility_AIActionDef", menuName = "Defs/AI/Actions/YuggothAbility_AIActionDef")]
	public class AIActionYuggothAbilityDef : AIActionDef
	{
		/// <summary>
		/// Read by index in Execute, as described above: stack ability first, panic ability second.
		/// </summary>
		[Header("Gameplay")]
		public TacticalAbilityDef[] AbilityDefs;
	}
}
