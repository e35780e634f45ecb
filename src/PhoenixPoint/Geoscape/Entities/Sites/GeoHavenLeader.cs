/*
 * Serializable haven leader that takes part in diplomacy under its unit id. It stores the faction
 * def rather than the faction. Faction looks up the live faction in the current level's
 * GeoLevelController on every read, so a geoscape level must be current.
 */
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Levels;
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Entities.Sites
{
	[SerializeType]
	public class GeoHavenLeader : IDiplomaticParty
	{
		public GeoHavenLeader(GeoFaction faction, GeoUnitId id, CharacterIdentity identity)
		{
			this.Id = id;
			this.FactionDef = faction.Def.PPFactionDef;
			this.Identity = identity;
		}

		private GeoHavenLeader()
		{
		}

		public GeoFaction Faction
		{
			get
			{
				return GameUtl.CurrentLevel().GetComponent<GeoLevelController>().GetFaction(this.FactionDef, false);
			}
		}

		public string GetName()
		{
			return this.Identity.Name;
		}

		[SerializeMember]
		public readonly GeoUnitId Id;

		[SerializeMember]
		public readonly PPFactionDef FactionDef;

		[SerializeMember]
		public readonly CharacterIdentity Identity;

		/// <summary>
		/// Neither constructor sets this, so it stays null until it is assigned.
		/// </summary>
		[SerializeMember]
		public PartyDiplomacy Diplomacy;

		IDiplomaticPartyKey IDiplomaticParty.Key
		{
			get
			{
				return this.Id;
			}
		}

		PartyDiplomacy IDiplomaticParty.Diplomacy
		{
			get
			{
				return this.Diplomacy;
			}
		}

	}
}
