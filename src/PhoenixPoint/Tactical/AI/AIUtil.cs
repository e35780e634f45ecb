/*
 * Static helpers for the tactical AI. They measure path lengths and sample points along a path,
 * and they pick or rank weapon shoot targets by predicted health plus armor damage. They also list
 * the actors a shot or damage ability would reach, depending on the payload's delivery type, and
 * weight enemies by priority, aggro and tag-derived actor type. Console commands inspect or change
 * AI state for the actor under the cursor. test_ai_template starts a coroutine that scores each
 * action in that actor's template and spawns debug objects under one root transform, which the
 * "Clear" argument destroys again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.Levels.Missions;
using PhoenixPoint.Tactical.View;

namespace PhoenixPoint.Tactical.AI
{
	public static class AIUtil
	{
		/// <summary>
		/// Builds an AI path request capped at the actor's AIActor.MaxPathLength and reads its
		/// status right after Calculate. Only a Complete status returns the length; any other
		/// status returns positive infinity, so a caller taking the minimum ranks an unreachable
		/// destination behind every finite path.
		/// </summary>
		public static float GetPathLength(TacticalActor actor, Vector3 source, Vector3 destination, bool useAStar, float destinationRadius = 0, NavMeshPathRequest.PositionFilter positionsInRadiusFilter = null)
		{
			var request = actor.TacticalLevel.GetAiPathRequest(actor, actor.AIActor.MaxPathLength);
			request.Src = source;
			request.Dst = destination;
			request.UseAStar = useAStar;
			request.DestinationRadius = destinationRadius;
			request.PositionsInRadiusFilter = positionsInRadiusFilter;

			request.Calculate();

			if (request.Status == PathStatus.Complete)
			{
				return request.Length;
			}

			return float.PositiveInfinity;
		}

		/// <summary>
		/// Yields a point at every deltaDistance from the start while the distance is below the
		/// path length, then always yields the last node's position. For example, length 2.5 with
		/// delta 1 samples distances 0, 1 and 2, then the end point, for four points. A zero-length
		/// path yields only the end point.
		/// </summary>
		public static IEnumerable<Vector3> GetPointsAlongPath(PathRequest pathRequest, float deltaDistance = 1)
		{
			var pathLength = pathRequest.Length;
			var distance = 0f;
			while (distance < pathLength)
			{
				yield return pathRequest.PointAtDistance(distance);
				distance += deltaDistance;
			}
			yield return pathRequest.Path.Last().Position;
		}
		/// <summary>
		/// Scores each candidate by health plus armor damage from the weapon's payload and keeps
		/// the best. The first candidate is kept as a fallback, so if every candidate predicts zero
		/// damage the first one is returned instead of null. The comparison is strict, so ties keep
		/// the earlier candidate. No candidates gives null.
		/// </summary>
		public static TacticalAbilityTarget GetShootTarget(Weapon weapon, TacticalAbilityTarget target, Vector3? shooterPosition = null, TacticalTargetData targetData = null)
		{
			var targets = weapon.GetShootTargets(target, shooterPosition, targetData);
			TacticalAbilityTarget selectedTarget = null;
			float maxDamage = 0;
			foreach (var newTarget in targets)
			{
				var damageResult = default(DamageResult);
				// A candidate's tactical item takes precedence over its actor as the damage
				// receiver; the actor is used only when there is no item.
				var damageReiver = (IDamageReceiver)newTarget.TacticalItem ?? newTarget.Actor;
				weapon.GetDamagePayload().CalculateDamageResultForAiTarget(damageReiver, ref damageResult);

				if (selectedTarget == null)
				{
					selectedTarget = newTarget;
				}

				var damage = damageResult.HealthDamage + damageResult.ArmorDamage;
				if (maxDamage < damage)
				{
					maxDamage = damage;
					selectedTarget = newTarget;
				}
			}

			return selectedTarget;
		}
		/// <summary>
		/// Uses the same damage score as GetShootTarget but returns every candidate paired with its
		/// score, sorted highest first. List.Sort is not stable, so candidates with equal scores
		/// may come back in any order.
		/// </summary>
		public static List<KeyValuePair<TacticalAbilityTarget, float>> GetShootTargetsWithScores(Weapon weapon, TacticalAbilityTarget target, Vector3? shooterPosition = null, TacticalTargetData targetData = null)
		{
			var targets = weapon.GetShootTargets(target, shooterPosition, targetData).ToList();
			var damageTargets = new List<KeyValuePair<TacticalAbilityTarget, float>>(targets.Count);
			foreach (TacticalAbilityTarget newTarget in targets)
			{
				DamageResult damageResult = default(DamageResult);
				var damageReiver = (IDamageReceiver)newTarget.TacticalItem ?? newTarget.Actor;
				weapon.GetDamagePayload().CalculateDamageResultForAiTarget(damageReiver, ref damageResult);
				var damage = damageResult.HealthDamage + damageResult.ArmorDamage;
				var damageTarget = new KeyValuePair<TacticalAbilityTarget, float>(newTarget, damage);
				damageTargets.Add(damageTarget);
			}
			damageTargets.Sort((a, b) => b.Value.CompareTo(a.Value));
			return damageTargets;
		}
		/// <summary>
		/// Lazily enumerates the actors a shot from shootPos at the target would reach. When no
		/// ShootAbilityDef is given, the weapon's own is used, and its targeting data supplies the
		/// range for the sphere case. Delivery types other than the five handled here yield
		/// nothing.
		/// </summary>
		public static IEnumerable<TacticalActorBase> GetAffectedTargetsByShooting(Vector3 shootPos, TacticalActor sourceActor, Weapon sourceWeapon, TacticalAbilityTarget target, ShootAbilityDef shootAbility = null)
		{
			var shootAbilityDef = shootAbility;
			if (shootAbilityDef == null)
			{
				shootAbilityDef = sourceWeapon.WeaponDef.GetAbilityDef<ShootAbilityDef>();
			}
			var targetData = sourceWeapon.GetWeaponTargetsTargetingData(shootAbilityDef);
			var damagePayload = sourceWeapon.GetDamagePayload();

			// Single-target deliveries run no area search. They yield at most one friendly or
			// neutral actor reported by the friendly-fire check, then the target's actor, and
			// stop.
			if (damagePayload.DamageDeliveryType == DamageDeliveryType.DirectLine ||
				damagePayload.DamageDeliveryType == DamageDeliveryType.Parabola ||
				damagePayload.DamageDeliveryType == DamageDeliveryType.Melee)
			{
				if (sourceActor.TacticalPerception.CheckFriendlyFire(sourceWeapon, shootPos, target, out TacticalActor incidentalActor, FactionRelation.Friend | FactionRelation.Neutral))
				{
					yield return incidentalActor;
				}

				yield return target.Actor;

				yield break;
			}

			if (damagePayload.DamageDeliveryType == DamageDeliveryType.Sphere)
			{
				// The blast radius is the weapon spread plus the targeting range. The spread
				// depends on attack type, spread multipliers, the shooter's accuracy and the
				// distance to the target. For example, spread 1 and range 3 give radius 4 and a
				// squared radius of 16.
				var spread = sourceWeapon.GetWeaponSpread(shootAbilityDef.AttackType, sourceWeapon.GetAllSpreadMultipliers(sourceActor), sourceActor.CharacterStats.Accuracy, (target.GetActorOrWorkingPosition() - shootPos).magnitude);
				float castRange = targetData.Range;

				var effectiveRangeSum = spread + castRange;
				var sqrAoeRadius = effectiveRangeSum * effectiveRangeSum;

				var targets = sourceActor.Map.GetActors<TacticalActorBase>().Where(ac => ac.IsActive);
				foreach (TacticalActorBase ac in targets)
				{
					// With a squared radius of 16, an actor whose position is within 4 of the
					// centre is yielded at once. The margin adds 2.5 squared to the squared
					// radius, so actors out to about 4.72 then have their aim points checked.
					// Actors further away are skipped even if a body part would reach.
					var sqrDistanceToBlastCenter = (ac.Pos - target.GetActorOrWorkingPosition()).sqrMagnitude;
					if (sqrDistanceToBlastCenter <= sqrAoeRadius)
					{
						yield return ac;
					}
					else if (sqrDistanceToBlastCenter <= (sqrAoeRadius + 2.5f * 2.5f)) // if the actor is not in the sphere center it has a chance to be in the radius with one of its body parts (head, arms, legs)
					{
						// check body parts
						var aimPoints = ac.GetAimPoints();
						// The break after the first aim point inside the radius makes each actor
						// appear at most once.
						foreach (Transform aimPoint in aimPoints)
						{
							var sqrDistanceFromPointToCenter = (aimPoint.position - target.GetWorkingPosition()).sqrMagnitude;
							if (sqrDistanceFromPointToCenter <= sqrAoeRadius)
							{
								yield return ac;
								break;
							}
						}
					}
				}
			}
			else if (damagePayload.DamageDeliveryType == DamageDeliveryType.Cone)
			{
				// The cone's tip is the perception's shot origin, and it points at the target's
				// working position. Its height is the payload range and its radius is the
				// payload's ConeRadius.
				var cone = new Cone();
				var consePos = sourceActor.TacticalPerception.GetShotOrigin(sourceWeapon, shootPos, target);
				var coneDir = (target.GetWorkingPosition() - consePos).normalized;
				var range = damagePayload.Range;
				var coneRadius = damagePayload.ConeRadius;
				cone.Tip = consePos;
				cone.Forward = coneDir;
				cone.Height = range;
				cone.Radius = coneRadius;

				var targets = sourceActor.Map.GetActors<TacticalActorBase>().Where(ac => ac.IsActive);
				foreach (TacticalActorBase ac in targets)
				{
					// An actor counts if its position or any one of its aim points lies in the
					// cone. It is yielded once at most.
					if (cone.Contains(ac.Pos))
					{
						yield return ac;
					}
					else
					{
						var aimPoints = ac.GetAimPoints();
						foreach (Transform aimPoint in aimPoints)
						{
							if (cone.Contains(aimPoint.position))
							{
								yield return ac;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same area test as GetAffectedTargetsByShooting, but centred on a given position, with
		/// the radius taken from the payload's area radius by delivery type (positive infinity is
		/// the argument passed). Because this is an iterator, the NotSupportedException for
		/// single-target deliveries is thrown on the first MoveNext, not at the call.
		/// </summary>
		public static IEnumerable<TacticalActorBase> GetAffectedTargetsByDamageAbility(TacticalActor sourceActor, Vector3 targetPosition, IDamageDealer damageAbility)
		{
			var damagePayload = damageAbility.GetDamagePayload();

			var areaRadius = damagePayload.GetAreaRadiusByDeliveryType(float.PositiveInfinity);

			if (damagePayload.DamageDeliveryType == DamageDeliveryType.DirectLine ||
				damagePayload.DamageDeliveryType == DamageDeliveryType.Parabola ||
				damagePayload.DamageDeliveryType == DamageDeliveryType.Melee)
			{
				throw new NotSupportedException("Non shoot abilities do not handle anything except sphere delivery type");
			}

			if (damagePayload.DamageDeliveryType == DamageDeliveryType.Sphere)
			{
				// The radius here has no weapon spread added, unlike the shooting variant.
				float effectiveRangeSum = areaRadius;
				var sqrAoeRadius = effectiveRangeSum * effectiveRangeSum;

				var targets = sourceActor.Map.GetActors<TacticalActorBase>().Where(ac => ac.IsActive);
				foreach (TacticalActorBase ac in targets)
				{
					// The same 2.5 margin applies as in the shooting variant. Radius 3 gives
					// squared radius 9, so actors whose position is within about 3.9 get their aim
					// points tested against the radius.
					var sqrDistanceToBlastCenter = (ac.Pos - targetPosition).sqrMagnitude;
					if (sqrDistanceToBlastCenter <= sqrAoeRadius)
					{
						yield return ac;
					}
					else if (sqrDistanceToBlastCenter <= (sqrAoeRadius + 2.5f * 2.5f)) // if the actor is not in the sphere center it has a chance to be in the radius with one of its body parts (head, arms, legs)
					{
						// check body parts
						var aimPoints = ac.GetAimPoints();
						foreach (Transform aimPoint in aimPoints)
						{
							var sqrDistanceFromPointToCenter = (aimPoint.position - targetPosition).sqrMagnitude;
							if (sqrDistanceFromPointToCenter <= sqrAoeRadius)
							{
								yield return ac;
								break;
							}
						}
					}
				}
			}
			else if (damagePayload.DamageDeliveryType == DamageDeliveryType.Cone)
			{
				var cone = new Cone();
				// With no weapon to ask for a shot origin, the cone tip is the actor's position
				// raised by 0.5 on the y axis.
				var consePos = sourceActor.Pos;
				consePos.y += 0.5f;
				var coneDir = (targetPosition - consePos).normalized;
				var range = damagePayload.Range;
				var coneRadius = damagePayload.ConeRadius;
				cone.Tip = consePos;
				cone.Forward = coneDir;
				cone.Height = range;
				cone.Radius = coneRadius;

				var targets = sourceActor.Map.GetActors<TacticalActorBase>().Where(ac => ac.IsActive);
				foreach (TacticalActorBase ac in targets)
				{
					if (cone.Contains(ac.Pos))
					{
						yield return ac;
					}
					else
					{
						var aimPoints = ac.GetAimPoints();
						foreach (Transform aimPoint in aimPoints)
						{
							if (cone.Contains(aimPoint.position))
							{
								yield return ac;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The weight starts at HighPriorityTargetWeight for high-priority targets and at 1
		/// otherwise. It is multiplied by the normalized aggro, then by the weight of the first
		/// type that matches, checked in the order civilian, combatant, key structure, resource
		/// crate. For example, priority weight 2, aggro 0.5 and combatant weight 1.5 give 1.5. An
		/// actor with none of these tags keeps the unscaled product.
		/// </summary>
		public static float GetEnemyWeight(AIBlackboard blackboard, TacticalActorBase enemy)
		{
			var result = blackboard.IsActorHighPriorityTarget(enemy) ?
				blackboard.AISettingsDef.HighPriorityTargetWeight :
				1.0f;
			result *= blackboard.GetActorAggroNormalized(enemy);

			if (CheckActorType(enemy, ActorType.Civilian))
			{
				result *= blackboard.AISettingsDef.CivilianWeight;
			}
			else if (CheckActorType(enemy, ActorType.Combatant))
			{
				result *= blackboard.AISettingsDef.CombatantWeight;
			}
			else if (CheckActorType(enemy, ActorType.KeyStructure))
			{
				result *= blackboard.AISettingsDef.KeyStructureWeight;
			}
			else if (CheckActorType(enemy, ActorType.ResourceCrate))
			{
				result *= blackboard.AISettingsDef.ResourceCrateWeight;
			}

			return result;
		}

		/// <summary>
		/// ActorType is used as a bit mask, so one call can test several types at once. It returns
		/// true when any of the actor's tags equals the shared tag of a type whose bit is set. A
		/// mask with none of the four bits set, or an actor with no matching tag, gives false.
		/// </summary>
		public static bool CheckActorType(TacticalActorBase actor, ActorType actorTypeMask)
		{
			foreach (var gameTag in actor.GameTags)
			{
				if ((actorTypeMask & ActorType.Civilian) != 0 && gameTag == actor.SharedData.SharedGameTags.CivilianTag)
				{
					return true;
				}

				if ((actorTypeMask & ActorType.Combatant) != 0 && gameTag == actor.SharedData.SharedGameTags.CombatantTag)
				{
					return true;
				}

				if ((actorTypeMask & ActorType.KeyStructure) != 0 && gameTag == actor.SharedData.SharedGameTags.KeyStructureTag)
				{
					return true;
				}

				if ((actorTypeMask & ActorType.ResourceCrate) != 0 && gameTag == actor.SharedData.SharedGameTags.ResourceCrateTag)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the type of the first matching tag in the actor's own tag order, so an actor
		/// with two type tags can get a different type here than the one that weights it in
		/// GetEnemyWeight. An actor that is not in play only logs an error; the lookup still runs.
		/// </summary>
		public static ActorType GetActorType(TacticalActorBase actor)
		{
			if (!actor.InPlay)
			{
				Debug.LogError($"Trying to get actor type for AI of {(object) actor} while it is not in play", actor);
			}

			var sharedData = actor.SharedData;
			foreach (GameTagDef actorTag in actor.GameTags)
			{
				if (actorTag == sharedData.SharedGameTags.CivilianTag)
				{
					return ActorType.Civilian;
				}

				if (actorTag == sharedData.SharedGameTags.CombatantTag)
				{
					return ActorType.Combatant;
				}

				if (actorTag == sharedData.SharedGameTags.KeyStructureTag)
				{
					return ActorType.KeyStructure;
				}

				if (actorTag == sharedData.SharedGameTags.ResourceCrateTag)
				{
					return ActorType.ResourceCrate;
				}
			}
			return ActorType.None;
		}

		/// <summary>
		/// With no arguments it prints the current DrawSelf flag. A first argument that parses as a
		/// bool sets the flag; one that parses as an integer sets it to whether the number is
		/// nonzero. Any other text and any further arguments are ignored without a message.
		/// </summary>
		[ConsoleCommand(Command = "debug_ai", Description = "[bool] enable/disable AI debug draws")]
		public static void DebugDrawAI(IConsole console, params string[] parameters)
		{
			if (parameters.Length == 0)
			{
				// print current state
				console.WriteLine(Base.AI.AIFaction.CtxAI.DrawSelf.ToString());
				return;
			}

			if (bool.TryParse(parameters[0], out bool boolResult))
			{
				Base.AI.AIFaction.CtxAI.DrawSelf = boolResult;
			}
			else if (int.TryParse(parameters[0], out int intResult))
			{
				Base.AI.AIFaction.CtxAI.DrawSelf = intResult != 0;
			}
		}

		/// <summary>
		/// Needs a tactical level view and an actor under the cursor; otherwise it throws a
		/// ConsoleCommandException, which ends the command.
		/// </summary>
		[ConsoleCommand(Command = "ai_actor_status", Description = "Displays the status of the AIActor")]
		public static void AIActorStatus(IConsole console)
		{
			var tacticalLevelController = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
			var view = tacticalLevelController != null ? tacticalLevelController.View : null;
			if (view == null)
			{
				throw new ConsoleCommandException("This command only works in a tactical level");
			}

			var actor = view.SelectAtCursor().Actor;
			if (actor == null)
			{
				throw new ConsoleCommandException("No Actor under the cursor");
			}

			console.WriteLine($"IsAlerted: {actor.AIActor.IsAlerted}");
			console.WriteLine($"JustAlerted: {actor.AIActor.JustAlerted}");
			console.WriteLine($"InitialAlertRadius: {actor.AIActor.InitialAlertRadius}");
			console.WriteLine($"AlertRadiusBonus: {actor.AIActor.AlertRadiusBonus}");
			console.WriteLine($"AlertRadius: {actor.AIActor.AlertRadius}");
		}

		/// <summary>
		/// Shares its name with the status reader; the console command name and the bool parameter
		/// tell them apart. It only sets the IsAlerted flag.
		/// </summary>
		[ConsoleCommand(Command = "set_ai_actor_alerted", Description = "Set the alert status of an AIActor")]
		public static void AIActorStatus(IConsole console, bool isAlerted)
		{
			var tacticalLevelController = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
			var view = tacticalLevelController != null ? tacticalLevelController.View : null;
			if (view == null)
			{
				throw new ConsoleCommandException("This command only works in a tactical level");
			}

			var actor = view.SelectAtCursor().Actor;
			if (actor == null)
			{
				throw new ConsoleCommandException("No Actor under the cursor");
			}

			actor.AIActor.IsAlerted = isAlerted;
		}

		/// <summary>
		/// The debug root is found or created before anything else. A case-insensitive "Clear"
		/// destroys the game object of every scored-target debug component under it and returns
		/// before the tactical level check. Any other call needs a TacticalActor under the cursor
		/// and runs the evaluation on that actor's timing.
		/// </summary>
		[ConsoleCommand(Command = "test_ai_template", Description = "Calculates the action scores from the ai template of the actor under the cursor")]
		public static void TestAI(IConsole console, params string[] args)
		{
			var AIDebugTransorm = UnityUtil.FindOrCreate("/AIActionsDebugTransform", true);
			if(args.Length != 0 && string.Compare(args[0],"Clear", true) == 0)
			{
				var comps = AIDebugTransorm.GetComponentsInChildren<TacAIScoredTargetDebug>();
				foreach (var comp in comps)
				{
					UnityEngine.Object.Destroy(comp.gameObject);
				}
				return;
			}

			var tacticalLevelController = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
			var view = tacticalLevelController != null ? tacticalLevelController.View : null;
			if (view == null)
			{
				throw new ConsoleCommandException("This command only works in a tactical level");
			}

			var actor = view.SelectAtCursor().Actor as TacticalActor;
			if (actor == null)
			{
				throw new ConsoleCommandException("No Actor under the cursor");
			}

			actor.Timing.Start(TestAICrt(actor, AIDebugTransorm.transform));
		}

		/// <summary>
		/// Puts the actor into a turn-start state: "start" ability traits, full action points, and
		/// StartTurn on each ability, iterating over a copy of the ability list. The evaluation
		/// runs with a newly built AIFaction rather than the actor's own faction.
		/// </summary>
		private static IEnumerator<NextUpdate> TestAICrt(TacticalActor actor, Transform AIDebugTransform)
		{
			actor.SetAbilityTraits(Global.Enumerate("start"));
			actor.CharacterStats.ActionPoints.SetToMax();
			foreach (var ability in actor.GetAbilities<TacticalAbility>().ToList())
			{
				ability.StartTurn();
			}
			var defRepo = actor.Repo;
			var settings = actor.SharedData.AISettingsDef;
			var aiFaction = new AIFaction(defRepo, settings);
			var targetsList = new List<AIScoredTarget>();
			var debugComponents = new List<TacAIScoredTargetDebug>();
			// BeforeEvaluation and AfterEvaluation bracket the whole loop, so every action is
			// evaluated inside a single pair of calls.
			yield return Timing.Current.Call(actor.BeforeEvaluation());
			foreach (var actionDef in actor.ActionsTemplateDef.ActionDefs)
			{
				var action = defRepo.Instantiate<AIAction>(actionDef);
				// The target list is reused and cleared for each action, so each pass holds only
				// that action's scored targets.
				targetsList.Clear();
				yield return Timing.Current.Call(aiFaction.EvaluateTargets(action, actor, actor.TacticalFaction, targetsList, null));
				foreach (var target in targetsList)
				{
					// Each scored target gets its own game object under the debug root, named
					// after the action definition, so one action can leave several objects.
					var go = new GameObject(actionDef.name);
					go.transform.SetParent(AIDebugTransform);
					var ai = go.AddComponent<TacAIScoredTargetDebug>();
					ai.SetupData(target);
					debugComponents.Add(ai);
				}
			}
			yield return Timing.Current.Call(actor.AfterEvaluation());

			// Colours are set only after all actions are scored, because each score is shaded
			// relative to the highest score across every action.
			var max = debugComponents.Max(x=>x.Score);
			foreach(var dbgComp in debugComponents)
			{
				dbgComp.SetScoreColor(dbgComp.Score, max);
			}
		}
	}
}
