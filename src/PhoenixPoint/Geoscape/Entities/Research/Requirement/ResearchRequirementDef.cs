/*
 * Base def for a research requirement, with display text and a factory for its runtime object.
 * TotalValue is the progress needed to complete, so the default of 1 completes on the first
 * counted event.
 */
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public abstract class ResearchRequirementDef : BaseDef
	{
		public LocalizedTextBind RequirementText;

		public bool IsRetroactive;

		public string Id;

		public abstract ResearchRequirement Instantiate();

		public override bool Equals(object other)
		{
			if (other == null || GetType() != other.GetType())
			{
				return false;
			}
			return (other as ResearchRequirementDef).Id == Id;
		}

		public virtual bool IsCounterRequirement => false;

		public int TotalValue = 1;
	}
}
