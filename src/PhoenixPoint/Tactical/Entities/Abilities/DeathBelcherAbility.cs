/*
 * Death ability that first runs the normal ragdoll death and then spawns one actor per listed
 * character def on free spots around the body, in the dead actor's faction. While it is attached,
 * it takes the place of every other DieAbility on the actor, holding them in a list and giving
 * them back when it is removed. The spawn coroutine waits for map updates to finish, may raise a
 * splash event, builds a grid of candidate points behind the body and hands those points out
 * nearest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Levels;
using Base.UI;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using PhoenixPoint.Common.Core;
using Unity.Mathematics;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class DeathBelcherAbility : RagdollDieAbility
	{
		public DeathBelcherAbilityDef DeathBelcherAbilityDef
		{
			get
			{
				return this.Def<DeathBelcherAbilityDef>();
			}
		}

		public override bool ShouldForceViewInWaitingState
		{
			get
			{
				return true;
			}
		}

		public override void AbilityAdded()
		{
			base.AbilityAdded();
			// Collects the actor's other die abilities and removes them in the next loop, so this
			// ability is the only die ability left to run.
			foreach (DieAbility dieAbility in this.TacticalActor.GetAbilities<DieAbility>())
			{
				if (dieAbility != this)
				{
					this._backupDieAbilities.Add(dieAbility);
				}
			}
			foreach (TacticalAbility tacticalAbility in this._backupDieAbilities)
			{
				this.TacticalActor.RemoveAbility(tacticalAbility);
			}
		}

		public override void AbilityRemovingStart()
		{
			// Gives the held die abilities back with their original source, then empties the list
			// so a later add starts fresh.
			foreach (TacticalAbility tacticalAbility in this._backupDieAbilities)
			{
				this.TacticalActor.AddAbility(tacticalAbility, tacticalAbility.Source);
			}
			this._backupDieAbilities.Clear();
			base.AbilityRemoved();
		}

		protected override IEnumerator<NextUpdate> Die(PlayingAction action)
		{
			// The base death runs to completion before anything spawns.
			yield return Timing.Call(base.Die(action), null);
			yield return Timing.Call(this.SpawnActorsCrt(), null);
			yield break;
		}

		protected virtual IEnumerator<NextUpdate> SpawnActorsCrt()
		{
			// Candidate points are snapped and tested against the map, so this waits frame by
			// frame until no map update is in progress.
			while (this.TacticalActor.Map.IsMapUpdateInProgress)
			{
				yield return NextUpdate.NextFrame;
			}
			if (this.DeathBelcherAbilityDef.SplashEffectEvent)
			{
				this.TacticalActor.TacActorEventusComponent.RaiseEvent(this.DeathBelcherAbilityDef.SplashEffectEvent, false);
				yield return NextUpdate.Seconds(0.1f);
			}
			// Offsets run -2.51, -1.51, -0.51, 0.49, 1.49 and 2.49 on both axes. That gives a 6 by
			// 6 grid of 36 points, centred on a spot behind the actor at its agent radius plus
			// 0.5.
			float gridExtent = 2.51f;
			Vector3 pos = this.TacticalActor.Pos;
			float backOffsetDistance = this.TacticalActor.TacticalNav.AgentNavSettings.AgentRadius + 0.5f;
			Vector3 right = this.TacticalActor.transform.right;
			Vector3 forward = this.TacticalActor.transform.forward;
			Vector3 startPosition = pos + -forward * backOffsetDistance;
			List<Vector3> positions = new List<Vector3>();
			for (float sideOffset = -gridExtent; sideOffset < gridExtent; sideOffset += 1f)
			{
				for (float forwardOffset = -gridExtent; forwardOffset < gridExtent; forwardOffset += 1f)
				{
					Vector3 snappedPosition = this.TacticalActor.Map.SnapXYZ(startPosition + right * sideOffset + forward * forwardOffset, this.TacticalActor.TacticalNav.FloorLayers, 0.7f);
					positions.Add(snappedPosition);
				}
			}
			// Sorts the points so the one nearest the body, by squared distance, comes first.
			positions.Sort((Vector3 l, Vector3 r) => Comparer<float>.Default.Compare((l - pos).sqrMagnitude, (r - pos).sqrMagnitude));
			foreach (TacCharacterDef def in this.DeathBelcherAbilityDef.TacCharacterDefs)
			{
				// Each def takes the nearest remaining point where it can stand. Points that fail
				// the check are discarded as well, so once the list is empty, later defs spawn
				// nothing.
				while (positions.Count > 0)
				{
					Vector3 spawnPosition = positions[0];
					positions.RemoveAt(0);
					NavMeshNavigationComponentDef navMeshNavigationComponentDef = def.Data.ComponentSetTemplate.Components.OfType<NavMeshNavigationComponentDef>().FirstOrDefault<NavMeshNavigationComponentDef>();
					PerceptionComponentDef perceptionComponentDef = def.Data.ComponentSetTemplate.Components.OfType<PerceptionComponentDef>().FirstOrDefault<PerceptionComponentDef>();
					if (this.TacticalActor.Map.CanStandAt(navMeshNavigationComponentDef, perceptionComponentDef, spawnPosition))
					{
						ActorSpawner.SpawnActor<TacticalActor>(def.Data.GenerateInstanceComponentSetDef(), new TacActorInstanceData
						{
							Pos = spawnPosition,
							OverrideTransform = true,
							Rot = quaternion.LookRotation(spawnPosition - pos, Vector3.up),
							FactionDef = this.TacticalActor.TacticalFaction.TacticalFactionDef
						}, true);
						break;
					}
				}
			}
			yield break;
		}

		private List<TacticalAbility> _backupDieAbilities = new List<TacticalAbility>();
	}
}
