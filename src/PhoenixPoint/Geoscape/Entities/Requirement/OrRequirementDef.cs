/*
 * Passes when at least one sub-requirement passes for the context, checking them in list order and
 * stopping at the first success.
 */
using System.Collections.Generic;
using Base.Eventus;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Requirement
{
	[CreateAssetMenu(fileName = "OrRequirementDef", menuName = "Defs/Requrements/OrRequirementDef")]
	public class OrRequirementDef : SimpleRequirementDef
	{
		public List<SimpleRequirementDef> SubRequirements;

		public override bool IsRequirementMet(BaseEventContext context)
		{
			// Without this check an empty list would fall through to false; here it passes
			// instead.
			if (SubRequirements.Count == 0)
			{
				return true;
			}
			using (List<SimpleRequirementDef>.Enumerator enumerator = SubRequirements.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.IsRequirementMet(context))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
