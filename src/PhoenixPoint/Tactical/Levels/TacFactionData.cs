using System.Collections.Generic;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels.FactionEffects;

namespace PhoenixPoint.Tactical.Levels
{
	/// <summary>
	/// Saved state of one tactical faction. Relations are keyed by faction def, since the live
	/// factions are created anew on load.
	/// </summary>
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class TacFactionData
	{
		public PPFactionDef FactionDef;

		public int TurnNumber;

		public float ExperienceMultiplier;

		public Dictionary<TacticalFactionDef, FactionRelation> Relations;

		public List<TacticalFactionEffect> FactionEffects;

		public Dictionary<TacticalActorBase, TacticalFactionVision.KnownCounters> KnownActors;

		public AIBlackboardData AIBlackboardData;
	}
}
