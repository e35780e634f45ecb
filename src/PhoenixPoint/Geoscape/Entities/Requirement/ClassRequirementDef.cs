/*
 * Passes when the context supplies an actor whose game tags include the required class tag.
 */
using System;
using Base.Eventus;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Requirement
{
	[CreateAssetMenu(fileName = "ClassRequirementDef", menuName = "Defs/Requrements/ClassRequirementDef")]
	public class ClassRequirementDef : SimpleRequirementDef
	{
		public ClassTagDef RequiredClass;

		public override bool IsRequirementMet(BaseEventContext context)
		{
			// A context that carries no actor fails here instead of throwing.
			if (!(context is ICommonActorProvider))
			{
				return false;
			}
			return (context as ICommonActorProvider).GetCommonActor().GameTags.Contains(RequiredClass);
		}
	}
}
