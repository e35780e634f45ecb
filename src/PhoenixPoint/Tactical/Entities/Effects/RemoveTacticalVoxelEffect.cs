/*
 * Clears tactical voxels of masked types around the target position. When any were cleared, it
 * adds the configured stat modifications to the source actor, scaled by the cleared count. Nothing
 * happens in a simulation, which is signalled by a predictor in the damage params.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Levels;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	/// <summary>
	/// Removes actor's tactical voxels.
	/// Uses 'Source' damage payload radius if available. Falls back to 'RemoveTacticalVoxelEffectDef.Radius'.
	/// </summary>
	[CreateAssetMenu(fileName = "RemoveTacticalVoxelEffectDef", menuName = "Defs/Effects/RemoveTacticalVoxelEffectDef")]
	[DefTarget(typeof(RemoveTacticalVoxelEffect))]
	[DontCreateDefaultDefInstance]
	public class RemoveTacticalVoxelEffectDef : EffectDef
	{
		/// <summary>
		/// Bit mask: a voxel qualifies when any of its type bits overlaps this value.
		/// </summary>
		[Base.Utils.PropertyAttributes.EnumMask]
		public TacticalVoxelType VoxelsToRemove;

		[Tooltip("Will be overriden if effect Source (Weapon, Ability) has DamagePayload")]
		public float Radius;
		public ItemStatModification[] ActorStatModificationPerVoxel;
	}

	public class RemoveTacticalVoxelEffect : Effect
	{
		public RemoveTacticalVoxelEffectDef RemoveTacticalVoxelsEffectDef
		{
			get { return (RemoveTacticalVoxelEffectDef)BaseDef; }
		}

		public float GetRadius(EffectTarget target)
		{
			DamageEffect.Params param = target.GetParam<DamageEffect.Params>();
			// Only a positive area radius in the damage params replaces the def radius.
			if (param != null && param.AreaRadius > 0f)
			{
				return param.AreaRadius;
			}
			return RemoveTacticalVoxelsEffectDef.Radius;
		}

		protected override void OnApply(EffectTarget target)
		{
			if (IsSimulation(target))
			{
				return;
			}

			float radius = GetRadius(target);
			var voxelMatrix = Base.Core.GameUtl.CurrentLevel().GetComponent<TacticalVoxelMatrix>();
			// The cube bounds only narrow the query; the squared-distance filter then keeps a
			// sphere of the radius.
			var searchBox = new Bounds(target.Position, Vector3.one * radius * 2f);
			var sqrRadius = radius * radius;
			var voxels = voxelMatrix.GetVoxels(searchBox)
									.Where(v => (target.Position - v.Position).sqrMagnitude <= sqrRadius)
									.Where(v => (v.GetVoxelType() & RemoveTacticalVoxelsEffectDef.VoxelsToRemove) != 0)
									.Where(v =>
									{
										// Both ends are raised by 0.1 so the obstacle line runs
										// just above floor level. A voxel is cleared only when the
										// cast reports nothing.
										var start = target.Position + Vector3.up * 0.1f;
										var end = v.Position + Vector3.up * 0.1f;
										SpawnTacticalVoxelEffect.ObstacleCast.SetLine(start, end);
										return !SpawnTacticalVoxelEffect.ObstacleCast.Cast();
									});

			int count = 0;
			foreach (var voxel in voxels)
			{
				voxel.SetVoxelType(TacticalVoxelType.Empty, 0, 0);
				count++;
			}

			if (count == 0 || RemoveTacticalVoxelsEffectDef.ActorStatModificationPerVoxel.Length == 0)
			{
				return;
			}

			TacticalActor sourceActor = Source.GetSourceTacticalActorBase() as TacticalActor;
			if (sourceActor == null)
			{
				return;
			}

			// Modifications are attributed to the source's def, or to this effect's def when the
			// source has none.
			Base.Defs.BaseDef sourceDef = Source.GetSourceBaseDef();
			if (sourceDef == null)
			{
				sourceDef = RemoveTacticalVoxelsEffectDef;
			}

			foreach (ItemStatModification statModification in RemoveTacticalVoxelsEffectDef.ActorStatModificationPerVoxel)
			{
				Base.Entities.Statuses.BaseStat actorStat = sourceActor.CharacterStats.TryGetStat(statModification.TargetStat);
				if (actorStat != null)
				{
					Base.Entities.Statuses.StatModification actorStatMod = statModification.GetStatModification(sourceDef);
					// Each modification is accumulated by the cleared-voxel count before it is
					// added to the matching stat.
					actorStatMod = actorStatMod.AccumulateModification(count);
					actorStat.AddStatModification(actorStatMod);
				}
			}
		}

		/// <summary>
		/// A predictor in the damage params marks a simulation.
		/// </summary>
		public override bool IsSimulation(EffectTarget target)
		{
			return target.GetParam<DamageEffect.Params>()?.Predictor != null;
		}
	}
}
