/*
 * Editor template that creates a ProtectActorFactionObjective for the inspector tag, binding it to
 * the faction that receives the objective.
 */
using Base.Serialization.General; using PhoenixPoint.Common.Entities.GameTags; using UnityEngine;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	[SerializeType(InheritCustomCreateFrom = typeof(FactionObjectiveDef))]
	[CreateAssetMenu(fileName = "ProtectActorFactionObjectiveDef", menuName = "Defs/Levels/Missions/FactionObjectives/Protect Actor")]
	public class ProtectActorFactionObjectiveDef : FactionObjectiveDef
	{
		/// <summary>
		/// The tag selects which actors must stay alive, matched against actor game tags on the
		/// map.
		/// </summary>
		[Header("Protect Actor")]		[Tooltip("Tag that is used to find which actors must be protected on the mission")]		public GameTagDef ProtectTargetGameTag;		protected override FactionObjective GenerateObjective(TacticalLevelController level, TacticalFaction faction)
		{
			return new ProtectActorFactionObjective(level, base.MissionObjectiveData, faction, this.ProtectTargetGameTag);
		}
		public override void ValidateObject()
		{
			base.ValidateObject();
			// Missing tag only logs an error during validation.
			if (this.ProtectTargetGameTag == null)
			{
				Debug.LogError(base.name + " objective requires at target tag!", this);
			}
		}
	}
}
