/*
 * Each frame sweeps an upright capsule from the object up to Height and breaks any damagable
 * object whose toughness is below Force. When it has no owning actor, or during that actor's own
 * turn, it also damages other tactical actors near the capsule base. Start caches the owning actor
 * that this check uses.
 */
using Base.Levels;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
	public class DemolitionBody : MonoBehaviour
	{
		private void Start()
		{
			this._selfActor = TacUtil.GetActorFromTransform<TacticalActor>(base.transform);
		}

		private void Update()
		{
			this.DestroyEverythingYouTouch();
		}

		private void DestroyEverythingYouTouch()
		{
			using (new UnityProfilerScope("DestroyEverythingYouTouch"))
			{
				// Only floor, wall and default layer colliders are checked.
				int mask = UnityLayers.FloorWallsAll | UnityLayers.Default;
				Vector3 position = base.transform.position;
				Collider[] overlaps = Physics.OverlapCapsule(position, position + new Vector3(0f, this.Height, 0f), this.Radius, mask);
				// With no owning actor, units are always hurt.
				bool hurtUnits = this._selfActor == null || this._selfActor.DuringOwnTurn;
				foreach (Collider collider in overlaps)
				{
					IDamagableObject damagable = collider.gameObject.GetComponent<IDamagableObject>();
					// Toughness must be strictly below Force, so equal toughness survives.
					if (damagable != null && damagable.GetToughness() < this.Force)
					{
						// Hits step up the capsule in Radius increments. With Height 10 and Radius
						// 1 there are 10 hits, at heights 0 to 9. A Height below Radius gives zero
						// hits, so nothing breaks.
						int hitCount = (int)(this.Height / this.Radius);
						for (int j = 0; j < hitCount; j++)
						{
							damagable.ApplyDamage(position + new Vector3(0f, this.Radius * j, 0f), this.Radius, this.Force);
						}
					}
					if (hurtUnits)
					{
						TacticalActor actor = collider.gameObject.GetComponent<TacticalActor>();
						// Only actors standing between the base and ActorsHeight above it count.
						// The owning actor is excluded.
						if (!(actor == null) && !(actor == this._selfActor) && actor.transform.position.y <= position.y + this.ActorsHeight && actor.transform.position.y >= position.y)
						{
							// This is a 3D distance that includes height. With ActorsRadius 0.5,
							// an actor 0.3 up and 0.3 across gives 0.09 + 0.09 = 0.18, which is
							// below 0.25, so it is hit.
							float sqrMagnitude = (actor.transform.position - position).sqrMagnitude;
							float actorsRadius = this.ActorsRadius;
							if (sqrMagnitude < actorsRadius * actorsRadius)
							{
								// Force is dealt as both armor and health damage on every frame
								// the actor stays in range.
								actor.ApplyDamage(new DamageResult
								{
									ArmorDamage = this.Force,
									HealthDamage = this.Force,
									ImpactForce = (actor.transform.position - position).normalized * this.Force,
									ImpactHit = new CastHit
									{
										Collider = collider,
										Normal = (position - actor.transform.position).normalized,
										Point = collider.transform.position
									},
									DamageOrigin = position,
									Source = this
								});
							}
						}
					}
				}
			}
		}

		public float Radius = 1f;

		public float ActorsRadius = 0.5f;

		public float Height = 10f;

		public float ActorsHeight = 1f;

		public float Force = 1f;

		private TacticalActor _selfActor;
	}
}
