/*
 * Defines a counter research requirement that matches units by actor def, by game tag and by
 * faction. Instantiate creates the ActorResearchRequirement that tracks progress. The two static
 * checks treat a null requirement as "any". A tag is satisfied by the actor def itself or by any
 * of the unit's parts and items. IsValidActorForTag works on mission result data, while
 * IsValidActor works on a Geoscape unit and its class def.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class ActorResearchRequirementDef : ResearchRequirementDef
	{
		/// <summary>
		/// Required actor def; null accepts any actor.
		/// </summary>
		public TacticalActorDef Actor;

		/// <summary>
		/// Required tag, found on the actor def or on any of its parts; null skips the tag check.
		/// </summary>
		public GameTagDef Tag;

		/// <summary>
		/// Only deaths in this faction's mission results count; null accepts every faction other
		/// than the owner.
		/// </summary>
		public PPFactionDef Faction;

		public override bool IsCounterRequirement => true;

		public override ResearchRequirement Instantiate()
		{
			return new ActorResearchRequirement(this);
		}

		public static bool IsValidActorForTag(TacticalActorDef actorDef, IEnumerable<TacticalItemDef> bodyparts, TacticalActorDef actorRequirement, GameTagDef tagRequirement)
		{
			// An actor requirement must match the actor def by reference.
			if (actorRequirement != null && actorRequirement != actorDef)
			{
				return false;
			}
			// Fails only when the tag is on neither the actor def nor any body part. Example: the
			// actor def lacks the tag but one arm item has it, so the check passes.
			if (tagRequirement != null && !actorDef.GameTags.Contains(tagRequirement) && !bodyparts.Any((TacticalItemDef b) => b.Tags.Contains(tagRequirement)))
			{
				return false;
			}
			return true;
		}

		public static bool IsValidActor(GeoTacUnit unit, TacticalActorDef actorRequirement, GameTagDef tagRequirement)
		{
			// A null unit is rejected.
			if (unit == null)
			{
				return false;
			}
			TacticalActorBaseDef tacticalActorBaseDef = unit.ClassDef.TacticalActorBaseDef;
			if (actorRequirement != null && actorRequirement != tacticalActorBaseDef)
			{
				return false;
			}
			if (tagRequirement != null)
			{
				bool hasTag = tacticalActorBaseDef.GameTags.Contains(tagRequirement);
				if (!hasTag)
				{
					// Only alien mutation classes contribute their own body parts and equipment;
					// other units start with an empty list.
					IEnumerable<TacticalItemDef> unitParts = unit is GeoAlienMutationClass geoAlienMutationClass ? ((IEnumerable<TacticalItemDef>)geoAlienMutationClass.BodyParts) : null;
					List<TacticalItemDef> equipment = ((!(unit is GeoAlienMutationClass alienMutationClass)) ? null : alienMutationClass.Equipment);
					if (unitParts == null)
					{
						unitParts = Enumerable.Empty<TacticalItemDef>();
					}
					if (equipment != null)
					{
						unitParts = unitParts.Concat(equipment);
					}
					// Template body parts from the class def are always searched as well, after
					// any mutation parts.
					unitParts = unitParts.Concat(unit.ClassDef.GetTemplateBodyparts());
					hasTag = unitParts.Any((TacticalItemDef b) => b.Tags.Contains(tagRequirement));
				}
				if (!hasTag)
				{
					return false;
				}
			}
			return true;
		}
	}
}
