/*
 * Applies the single-target effect to every collider found in a sphere around the target position,
 * optionally spawning an object there first.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Effects;
using UnityEngine;

namespace Base.Entities.Effects
{
	public class VolumeEffect : MultiTargetEffect
	{
		public VolumeEffectDef VolumeEffectDef
		{
			get
			{
				return this.Def<VolumeEffectDef>();
			}
		}

		/// <summary>
		/// Virtual so a subclass can choose the radius per target; here it is always the def's
		/// Radius.
		/// </summary>
		protected virtual float GetRadius(EffectTarget target)
		{
			return VolumeEffectDef.Radius;
		}

		public override IEnumerable<EffectTarget> GetSingleTargets(EffectTarget target)
		{
			PhysicsCast physicsCast = new PhysicsCast
			{
				LayerMask = (int)VolumeEffectDef.LayerMask,
				SingleResult = false,
				Sphere = new Sphere(target.Position, GetRadius(target))
			};
			physicsCast.Cast();
			List<CastResult> results = physicsCast.Results;
			// Lazily builds one copy of the original target per hit, with its GameObject replaced
			// by the hit collider's object.
			return results.Select(delegate(CastResult r)
			{
				EffectTarget effectTarget = target.Copy();
				effectTarget.GameObject = r.Collider.gameObject;
				return effectTarget;
			});
		}

		protected virtual void SpawnObject(EffectTarget target)
		{
			// Skipped during prediction so that nothing is spawned.
			if (VolumeEffectDef.ObjectToSpawn != null && !IsSimulation(target))
			{
				Object.Instantiate(VolumeEffectDef.ObjectToSpawn, target.Position, target.Rotation);
			}
		}

		public override void ApplicationStart(EffectTarget target)
		{
			base.ApplicationStart(target);
			SpawnObject(target);
		}
	}
}
