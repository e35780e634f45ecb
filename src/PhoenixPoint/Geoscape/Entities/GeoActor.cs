/*
 * Abstract base for geoscape actor components. Initialize fills GeoLevel and ActionComponent, so
 * both are null until base initialization has run. Positions come from the Surface transform that
 * subclasses supply, not from the pivot.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
namespace PhoenixPoint.Geoscape.Entities
{
	[SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
	[DisallowMultipleComponent]
	public abstract class GeoActor : ActorComponent
	{
		public ActionComponent ActionComponent;
		public abstract Transform Surface { get; protected set; }
		public GeoActorDef GeoActorDef => this.Def<GeoActorDef>();
		public Transform PivotTransform => base.transform;
		public Vector3 WorldPosition => Surface.position;
		/// <summary>
		/// Builds a new GlobePos from the world position on every read.
		/// </summary>
		public GlobePos GlobePosition => new GlobePos(WorldPosition);
		public GeoLevelController GeoLevel { get; private set; }
		public override void Initialize()
		{
			base.Initialize();
			GeoLevel = GameUtl.LevelOf(base.gameObject).GetComponent<GeoLevelController>();
			ActionComponent = GetComponent<ActionComponent>();
		}
		public virtual void OnLevelStart()
		{
		}
	}
}
