/*
 * Passes only when every sub-requirement passes for the same context, checking them in list order.
 */
using System.Collections.Generic;
using Base.Eventus;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Requirement
{
	[CreateAssetMenu(fileName = "AndRequirementDef", menuName = "Defs/Requrements/AndRequirementDef")]
	public class AndRequirementDef : SimpleRequirementDef
	{
		public List<SimpleRequirementDef> SubRequirements;

		public override bool IsRequirementMet(BaseEventContext context)
		{
			// Stops at the first failing entry, so later ones are not evaluated; an empty list
			// passes.
			using (List<SimpleRequirementDef>.Enumerator enumerator = SubRequirements.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (!enumerator.Current.IsRequirementMet(context))
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
