/*
 * Editor template for PickItemObjective. It pairs the item to look for with the faction effect
 * applied when that item is picked, and validates that both are set.
 */
using Base.Serialization.General; using PhoenixPoint.Common.Entities.Items; using PhoenixPoint.Tactical.Levels.FactionEffects; using UnityEngine;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	[SerializeType(InheritCustomCreateFrom = typeof(FactionObjectiveDef))]
	[CreateAssetMenu(fileName = "PickItemObjectiveDef", menuName = "Defs/Levels/Missions/FactionObjectives/Pick Item")]
	public class PickItemObjectiveDef : FactionObjectiveDef
	{
		[Header("Pick Item")]
		[Tooltip("Tag that is used to find which actors must be protected on the mission")]		public ItemDef ItemDef;
		/// <summary>
		/// The effect applied to the faction once the item is found; the objective later uses it as
		/// its achieved marker.
		/// </summary>
		public TacticalFactionEffectDef FactionEffectDef;
		protected override FactionObjective GenerateObjective(TacticalLevelController level, TacticalFaction faction)
		{
			return new PickItemObjective(this.ItemDef, this.FactionEffectDef, base.MissionObjectiveData);
		}
		public override void ValidateObject()
		{
			base.ValidateObject();
			// Each missing reference only logs an error; the def still instantiates.
			if (this.ItemDef == null)
			{
				Debug.LogError(base.name + " objective requires ItemDef tag!", this);
			}
			if (this.FactionEffectDef == null)
			{
				Debug.LogError(base.name + " objective requires FactionEffectDef tag!", this);
			}
		}
	}
}
