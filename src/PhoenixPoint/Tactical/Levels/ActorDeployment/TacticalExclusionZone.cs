/*
 * Marks a box-shaped area where deploy zones must not place actors that carry certain deployment
 * tags. Awake caches the collider, precomputes whether the any-mission-actor tag is listed and
 * registers the zone with the level's TacticalMap, and OnDestroy unregisters it. Deploy zones call
 * ExcludesPos for each candidate spawn position.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Utils.Dbg;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.ActorDeployment
{
	[RequireComponent(typeof(BoxCollider))]
	public class TacticalExclusionZone : MonoBehaviour
	{
		private BoxCollider _boxCollider;

		private bool _excludeAnyActors;

		public List<ActorDeploymentTagDef> ExcludeActors;

		private void Awake()
		{
			_boxCollider = GetComponent<BoxCollider>();
			ActorDeploymentTagDef anyMissionActorTag = CommonHelpers.GetSharedGameTags().AnyMissionActorTag;
			// Precomputed so that ExcludesPos can skip the tag intersection for zones that exclude
			// every actor.
			_excludeAnyActors = ExcludeActors.Contains(anyMissionActorTag);
			// Registration happens only when the game has levels.
			if (GameUtl.GameComponent<Game>().HasAnyLevels)
			{
				GameUtl.LevelComponentOf<TacticalMap>(gameObject).RegisterExclusionZone(this);
			}
		}

		private void OnDestroy()
		{
			TacticalMap tacticalMap = GameUtl.LevelComponentOf<TacticalMap>(gameObject);
			if ((bool)tacticalMap)
			{
				tacticalMap.UnregisterExclusionZone(this);
			}
		}

		public bool ExcludesPos(IEnumerable<ActorDeploymentTagDef> tags, Vector3 pos)
		{
			// Tags decide only whether the zone applies; the position is then tested against the
			// axis-aligned bounds, so a rotated box covers more than its own shape.
			if ((_excludeAnyActors || tags.Intersect(ExcludeActors).Any()) )
			{
				return _boxCollider.bounds.Contains(pos);
			}

			return false;
		}

		/// <summary>
		/// Editor validation logs an error for an empty tag list, which would exclude nothing, and
		/// for null entries.
		/// </summary>
		private void OnValidate()
		{
			if (ExcludeActors != null)
			{
				bool flag = true;
				if ((ExcludeActors.Count == 0) & flag)
				{
					Diag.LogError(name + " exclusion zone doesn't have any tags set!", this);
				}
				if (ExcludeActors.Any((ActorDeploymentTagDef a) => a == null))
				{
					Diag.LogError(name + " exclusion zone has missing actor tags!", this);
				}
			}
		}
	}
}
