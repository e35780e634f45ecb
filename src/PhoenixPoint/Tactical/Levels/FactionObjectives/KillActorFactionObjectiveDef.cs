/*
 * Editor template that creates a KillActorFactionObjective for the tag set in the inspector, and
 * validates that the tag is present.
 */
using Base.Serialization.General; using PhoenixPoint.Common.Entities.GameTags; using UnityEngine;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	[SerializeType(InheritCustomCreateFrom = typeof(FactionObjectiveDef))]
	[CreateAssetMenu(fileName = "KillActorFactionObjectiveDef", menuName = "Defs/Levels/Missions/FactionObjectives/Kill Actor")]
	public class KillActorFactionObjectiveDef : FactionObjectiveDef
	{
		/// <summary>
		/// The tag is passed straight to the runtime objective, which compares it against actors'
		/// game tags.
		/// </summary>
		[Header("Kill Actor")]		[Tooltip("Tag that is used to find which actor must be killed on the mission")]		public GameTagDef KillTargetGameTag;		protected override FactionObjective GenerateObjective(TacticalLevelController level, TacticalFaction faction)
		{
			return new KillActorFactionObjective(base.MissionObjectiveData, this.KillTargetGameTag);
		}
		public override void ValidateObject()
		{
			base.ValidateObject();
			// A missing tag only logs an error; instantiation is not blocked.
			if (this.KillTargetGameTag == null)
			{
				Debug.LogError(base.name + " objective requires at target tag!", this);
			}
		}
	}
}
