/*
 * Lists the stat modifiers a TacStatsModifyStatus adds on apply and removes on unapply, each with
 * an optional popup message.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "TacStatsModifyStatusDef", menuName = "Defs/Statuses/TacStatsModifyStatus")]
	public class TacStatsModifyStatusDef : TacStatusDef
	{
		public StatsModifierPopup[] StatsModifiers;
	}
}
