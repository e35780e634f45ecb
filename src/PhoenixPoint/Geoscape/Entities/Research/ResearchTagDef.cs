/*
 * Marks game tags that group research, such as those ResearchBonusResearchRewardDef uses to scope
 * a research modifier.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research
{
	[DontCreateDefaultDefInstance]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "ResearchTagDef", menuName = "Defs/Tags/Research Tag")]
	public class ResearchTagDef : GameTagDef
	{
	}
}
