using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using Random = UnityEngine.Random;

namespace PhoenixPoint.Common.Entities.Characters
{
	/// <summary>
	/// Makes the characters a faction brings into the world: recruits, haven leaders and the
	/// soldiers of its deployments, with identities drawn from the faction's countries. Classes
	/// are drawn from the faction's unit list by weight; elite classes only where allowed.
	/// </summary>
	[Serializable]
	public class FactionCharacterGenerator
	{
		private static GeoLevelController Level => GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

		/// <summary>
		/// A random sex unless the options name one, and a country of the faction when it has any.
		/// </summary>
		public CharacterIdentity GenerateRandomSoldierIdentity(GeoFaction faction, RandomIdentityOptions options)
		{
			GeoCharacterSex sex = options.Sex != GeoCharacterSex.None
				? options.Sex
				: (Random.Range(0, 2) == 0 ? GeoCharacterSex.Female : GeoCharacterSex.Male);
			CountryDef[] countries = faction.Def.Countries;
			if (countries != null && countries.Length > 0)
			{
				return CharacterIdentity.GenerateRandomFactionSoldierIdentity(countries[Random.Range(0, countries.Length)], sex);
			}

			var identity = new CharacterIdentity { Sex = sex };
			identity.InitEmptySettingsWithRandom();
			identity.Name = CharacterIdentity.GenerateRandomNameByFaction(faction, sex);
			return identity;
		}

		/// <summary>
		/// A vehicle is named after its class.
		/// </summary>
		public CharacterIdentity GenerateRandomVehicleIdentity(GeoFaction faction, TacUnitClassDef classDef)
		{
			return new CharacterIdentity
			{
				Name = classDef.ClassViewElementDef?.DisplayName1?.Localize() ?? classDef.Name
			};
		}

		/// <summary>
		/// A class tag from the faction's units, drawn by weight; null when none fits.
		/// </summary>
		public ClassTagDef GetRandomFactionCharacterClass(GeoFaction faction, bool humansOnly, bool canGenerateElite)
		{
			var candidates = (faction.Def.Units ?? new GeoFactionDef.CharacterSpawnData[0])
				.Where(u => u.ClassTag != null && (canGenerateElite || !u.IsEliteUnit))
				.Where(u => !humansOnly || (FindClassDef(faction, u.ClassTag)?.IsHuman ?? false))
				.ToList();
			float totalWeight = candidates.Sum(u => u.RandomWeight);
			if (candidates.Count == 0)
			{
				return null;
			}
			if (totalWeight <= 0f)
			{
				return candidates[Random.Range(0, candidates.Count)].ClassTag;
			}

			float roll = Random.Range(0f, totalWeight);
			foreach (GeoFactionDef.CharacterSpawnData unit in candidates)
			{
				roll -= unit.RandomWeight;
				if (roll <= 0f)
				{
					return unit.ClassTag;
				}
			}

			return candidates[candidates.Count - 1].ClassTag;
		}

		public bool CheckForEliteCharacter(GeoFaction faction, GeoCharacter character)
		{
			return (faction.Def.Units ?? new GeoFactionDef.CharacterSpawnData[0])
				.Any(u => u.IsEliteUnit && u.ClassTag != null && character.GameTags.Contains(u.ClassTag));
		}

		public GroundVehicleItemDef GetVehicleItemDefFromClassDef(TacUnitClassDef classDef)
		{
			return GameUtl.GameComponent<DefRepository>().GetAllDefs<GroundVehicleItemDef>()
				.FirstOrDefault(v => v.VehicleClassDef == classDef);
		}

		/// <summary>
		/// A character of the tagged class with the given identity and the class's progression.
		/// </summary>
		public GeoCharacter GenerateCustomCharacter(GeoFaction faction, ClassTagDef classTag, CharacterIdentity identity)
		{
			CharacterClassDef classDef = FindClassDef(faction, classTag);
			return classDef != null ? Level.CreateCharacter(classDef, faction, identity) : null;
		}

		/// <summary>
		/// A soldier of a class drawn from the faction's units.
		/// </summary>
		public GeoTacUnit GenerateRandomSoldier(GeoFaction faction, int deployment, bool canGenerateElite)
		{
			return GenerateCharacter(faction, GetRandomFactionCharacterClass(faction, false, canGenerateElite), null);
		}

		/// <summary>
		/// A recruit of the given class, or of one drawn from the faction's human units; null when
		/// the faction has none.
		/// </summary>
		public GeoCharacter GenerateHavenRecruit(GeoFaction faction, int deployment, bool canGenerateElite, CharacterClassDef specificClass = null)
		{
			if (specificClass != null)
			{
				CharacterIdentity identity = specificClass.IsHuman ? GenerateRandomSoldierIdentity(faction, default) : null;
				return Level.CreateCharacter(specificClass, faction, identity);
			}

			return GenerateCharacter(faction, GetRandomFactionCharacterClass(faction, true, canGenerateElite), null);
		}

		/// <summary>
		/// The haven leader as a character of the leader's faction, with the leader's identity, tagged
		/// as the assassination mission's target.
		/// </summary>
		public GeoCharacter GenerateHavenLeader(GeoHavenLeader leader, bool canGenerateElite, int deployment)
		{
			GeoFaction faction = leader.Faction;
			GeoCharacter character = GenerateCharacter(faction, GetRandomFactionCharacterClass(faction, true, canGenerateElite), leader.Identity);
			// The leader carries the tag by which the assassination mission finds its target.
			GameTagDef leaderTag = Level.AvailableMissionTypes.OfType<AssassinateLeaderMissionTypeDef>().FirstOrDefault()?.KillTargetGameTag;
			if (character != null && leaderTag != null)
			{
				character.GameTags.Add(leaderTag);
			}
			return character;
		}

		private GeoCharacter GenerateCharacter(GeoFaction faction, ClassTagDef classTag, CharacterIdentity identity)
		{
			CharacterClassDef classDef = classTag != null ? FindClassDef(faction, classTag) : null;
			if (classDef == null)
			{
				return null;
			}
			if (identity == null && classDef.IsHuman)
			{
				identity = GenerateRandomSoldierIdentity(faction, default);
			}

			return Level.CreateCharacter(classDef, faction, identity);
		}

		/// <summary>
		/// The class def carrying the tag, preferring one made for the faction.
		/// </summary>
		private static CharacterClassDef FindClassDef(GeoFaction faction, ClassTagDef classTag)
		{
			List<CharacterClassDef> classDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<CharacterClassDef>()
				.Where(c => c.GetGameTags().Contains(classTag))
				.ToList();
			return classDefs.FirstOrDefault(c => c.TacticalActorBaseDef?.FactionDef == faction.Def.PPFactionDef)
				?? classDefs.FirstOrDefault();
		}
	}
}
