/*
 * At each turn start, sets the actor's action points to ReduceActionPointsTo times their maximum;
 * for example, 0.5 with a maximum of 4 gives 2.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom=typeof(TacStatus))]
	public class FatigueStatus : TacStatus
	{
		public FatigueStatusDef FatigueStatusDef => BaseDef as FatigueStatusDef;

		public override void StartTurn()
		{
			base.StartTurn();
			TacticalActor.CharacterStats.ActionPoints.Set(FatigueStatusDef.ReduceActionPointsTo * (float)TacticalActor.CharacterStats.ActionPoints.Max, true);
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "FatigueStatusDef", menuName = "Defs/Statuses/FatigueStatus")]
	public class FatigueStatusDef : TacStatusDef
	{
		/// <summary>
		/// A fraction of the maximum action points, not an absolute count.
		/// </summary>
		public float ReduceActionPointsTo;
	}
}
