/*
 * Base def for a yes-or-no check run against an event context; the And and Or defs combine these.
 */
using Base.Defs;
using Base.Eventus;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Requirement
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public abstract class SimpleRequirementDef : BaseDef
	{
		public abstract bool IsRequirementMet(BaseEventContext context);
	}
}
