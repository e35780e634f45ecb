/*
 * Holds a character's name, sex, country and appearance tags, and turns them into game tags or
 * reads them back from a tag set. The shared human customization data is loaded lazily by
 * InitSharedTags the first time it is needed; any method that reads the customization lists calls
 * it first. GetGameTags and ApplyGameTags export the non-null tags, and Init reads them back by
 * tag type. The InitEmptySettings methods, CopyFrom and the post-read upgrade for old saves all
 * fill unset fields from the customization lists. A console command copies a predefined soldier's
 * identity onto the selected character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using Base;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using Base.Utils.GameConsole;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewStates;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Characters
{
	[SerializeType(Version = 5)]
	[Serializable]
	public class CharacterIdentity
	{
		/// <summary>
		/// How CopyFrom treats fields left null after copying: None keeps them null, Default fills
		/// them from the first entry of each customization list, and Random fills them with random
		/// picks.
		/// </summary>
		public enum EmptyReplaceOperation
		{
			None,
			Default,
			Random
		}

		[SerializeMember]
		public string Name;

		[SerializeMember]
		public GeoCharacterSex Sex;

		[SerializeMember(PreviousNames = new[] { "VoiceProfile" })]
		public VoiceProfileTagDef VoiceProfileTag;

		[SerializeMember(PreviousNames = new[] { "Country" })]
		public CountryDef CountryTag;

		[SerializeMember(PreviousNames = new[] { "Face" })]
		public FaceTagDef FaceTag;

		[SerializeMember]
		public RaceTagDef RaceTag;

		[SerializeMember]
		public HairTagDef HairTag;

		[SerializeMember]
		public FacialHairTagDef FacialHairTag;

		[SerializeMember]
		public CustomizationColorTagDef HairColorTag;

		[SerializeMember]
		public CustomizationColorTagDef EyeColorTag;

		[SerializeMember]
		public CustomizationColorTagDef PrimaryColorTag;

		[SerializeMember]
		public CustomizationColorTagDef SecondaryColorTag;

		[SerializeMember]
		public CustomizationPatternTagDef PatternTag;

		private SharedGameTagsDataDef _sharedGameTags;

		/// <summary>
		/// Candidates for a random sex when Sex is unset, so a random identity is never given None.
		/// </summary>
		private static readonly List<GeoCharacterSex> validSex = new List<GeoCharacterSex>
		{
			GeoCharacterSex.Male,
			GeoCharacterSex.Female
		};

		private HumanCustomizationDef _humanCustomization;

		/// <summary>
		/// Worked out again on each read from Sex; None gives null.
		/// </summary>
		public GenderTagDef SexTag => GetSexTag();

		public CharacterIdentity()
		{
		}

		public CharacterIdentity(CharacterIdentity copyFrom)
		{
			// None keeps the source's null fields null, so the copy matches the source exactly.
			CopyFrom(copyFrom, EmptyReplaceOperation.None);
		}

		/// <summary>
		/// CountryTag is not included, so ApplyGameTags never writes a country tag.
		/// </summary>
		public List<GameTagDef> GetGameTags()
		{
			List<GameTagDef> tags = new List<GameTagDef>();
			SafeAddTag(tags, SexTag);
			SafeAddTag(tags, VoiceProfileTag);
			SafeAddTag(tags, FaceTag);
			SafeAddTag(tags, RaceTag);
			SafeAddTag(tags, HairTag);
			SafeAddTag(tags, FacialHairTag);
			SafeAddTag(tags, HairColorTag);
			SafeAddTag(tags, EyeColorTag);
			SafeAddTag(tags, PrimaryColorTag);
			SafeAddTag(tags, SecondaryColorTag);
			SafeAddTag(tags, PatternTag);
			return tags;
		}

		private void SafeAddTag(List<GameTagDef> gameTags, GameTagDef tag)
		{
			if (!(tag == null))
			{
				gameTags.Add(tag);
			}
		}

		private void InitSharedTags()
		{
			// Both shared fields are set together, so testing one is enough to skip the repository
			// lookup on later calls.
			if (_sharedGameTags != null)
			{
				return;
			}
			DefRepository defRepository = GameUtl.GameComponent<DefRepository>();
			_sharedGameTags = defRepository.GetComponent<SharedData>().SharedGameTags;
			_humanCustomization = _sharedGameTags.HumanCustomization;
		}

		private GenderTagDef GetSexTag()
		{
			InitSharedTags();
			// Any Sex value other than the three handled cases throws, naming the character in the
			// message.
			GenderTagDef result = Sex switch
			{
				GeoCharacterSex.None => null, 
				GeoCharacterSex.Female => _sharedGameTags.Genders.FemaleTag, 
				GeoCharacterSex.Male => _sharedGameTags.Genders.MaleTag, 
				_ => throw new NotImplementedException(string.Format("Character {0} has invalid GeoCharacterSex:{1}", Name, Sex)), 
			};
			return result;
		}

		public static CharacterIdentity GenerateRandomFactionSoldierIdentity(CountryDef countryDef, GeoCharacterSex sex)
		{
			CharacterIdentity characterIdentity = new CharacterIdentity
			{
				Sex = sex,
				CountryTag = countryDef
			};
			// Name is filled after the random fill, so the empty string that
			// InitEmptySettingsWithRandom puts in Name is overwritten. The name uses the sex
			// argument; if it is None, the identity gets a random Sex while the name is still
			// drawn for None.
			characterIdentity.InitEmptySettingsWithRandom();
			characterIdentity.Name = countryDef.GetRandomCharacterName(sex);
			return characterIdentity;
		}

		public static string GenerateRandomNameByFaction(GeoFaction faction, GeoCharacterSex sex)
		{
			return GenerateRandomNameByFaction(faction.Def, sex);
		}

		public static string GenerateRandomNameByFaction(GeoFactionDef faction, GeoCharacterSex sex)
		{
			// Draws a random country from the faction, then a name from that country.
			return faction.Countries.GetRandomElement().GetRandomCharacterName(sex);
		}

		public void ApplyGameTags(GameTagsList gameTags)
		{
			List<GameTagDef> tags = GetGameTags();
			// ReplaceExistingExclusive lets each identity tag replace any existing tag of its
			// exclusive kind, rather than sitting beside it.
			gameTags.MergeRange(tags, GameTagAddMode.ReplaceExistingExclusive);
		}

		public void InitEmptySettingsWithRandom()
		{
			InitSharedTags();
			Name = Name ?? string.Empty;
			// Only null or None fields change; any value already set is kept.
			Sex = ((Sex != GeoCharacterSex.None) ? Sex : validSex.GetRandomElement());
			VoiceProfileTag = VoiceProfileTag ?? _humanCustomization.DefaultVoiceProfileTags.GetRandomElement();
			FaceTag = FaceTag ?? _humanCustomization.FaceTags.GetRandomElement();
			RaceTag = RaceTag ?? _humanCustomization.RaceTags.GetRandomElement();
			HairTag = HairTag ?? _humanCustomization.HairTags.GetRandomElement();
			FacialHairTag = FacialHairTag ?? _humanCustomization.FacialHairTags.GetRandomElement();
			HairColorTag = HairColorTag ?? _humanCustomization.RandomSoldiersHairColorTags.GetRandomElement();
			EyeColorTag = EyeColorTag ?? _humanCustomization.EyeColorTags.GetRandomElement();
			// Armor colors and pattern always take the first entry, not a random one, so random
			// soldiers share the same default armor look.
			PrimaryColorTag = PrimaryColorTag ?? _humanCustomization.ArmorColorTags[0];
			SecondaryColorTag = SecondaryColorTag ?? _humanCustomization.ArmorSecondaryColorTags[0];
			PatternTag = PatternTag ?? _humanCustomization.ArmorPatternsTags[0];
		}

		public void Init(string name, IEnumerable<GameTagDef> tags)
		{
			InitSharedTags();
			Name = name;
			// Each field takes the first tag of its exact type in the sequence. A gender tag that
			// matches neither shared tag leaves Sex unchanged, and CountryTag is never touched.
			GenderTagDef genderTagDef = tags.OfType<GenderTagDef>().FirstOrDefault();
			if (genderTagDef == null)
			{
				Sex = GeoCharacterSex.None;
			}
			else if (genderTagDef == _sharedGameTags.Genders.FemaleTag)
			{
				Sex = GeoCharacterSex.Female;
			}
			else if (genderTagDef == _sharedGameTags.Genders.MaleTag)
			{
				Sex = GeoCharacterSex.Male;
			}
			VoiceProfileTag = tags.OfType<VoiceProfileTagDef>().FirstOrDefault();
			FaceTag = tags.OfType<FaceTagDef>().FirstOrDefault();
			RaceTag = tags.OfType<RaceTagDef>().FirstOrDefault();
			HairTag = tags.OfType<HairTagDef>().FirstOrDefault();
			FacialHairTag = tags.OfType<FacialHairTagDef>().FirstOrDefault();
			// The color fields are matched by their specific subtypes, so a primary color tag
			// cannot end up in HairColorTag.
			HairColorTag = tags.OfType<CustomizationHairColorTagDef>().FirstOrDefault();
			EyeColorTag = tags.OfType<CustomizationEyeColorTagDef>().FirstOrDefault();
			PrimaryColorTag = tags.OfType<CustomizationPrimaryColorTagDef>().FirstOrDefault();
			SecondaryColorTag = tags.OfType<CustomizationSecondaryColorTagDef>().FirstOrDefault();
			PatternTag = tags.OfType<CustomizationPatternTagDef>().FirstOrDefault();
		}

		public void InitEmptySettingsWithDefault()
		{
			InitSharedTags();
			Name = Name ?? string.Empty;
			// A Sex whose numeric value is zero is replaced with Male.
			Sex = ((Sex != 0) ? Sex : GeoCharacterSex.Male);
			VoiceProfileTag = VoiceProfileTag ?? _humanCustomization.DefaultVoiceProfileTags[0];
			FaceTag = FaceTag ?? _humanCustomization.FaceTags[0];
			RaceTag = RaceTag ?? _humanCustomization.RaceTags[0];
			HairTag = HairTag ?? _humanCustomization.HairTags[0];
			FacialHairTag = FacialHairTag ?? _humanCustomization.FacialHairTags[0];
			HairColorTag = HairColorTag ?? _humanCustomization.RandomSoldiersHairColorTags[0];
			EyeColorTag = EyeColorTag ?? _humanCustomization.EyeColorTags[0];
			PrimaryColorTag = PrimaryColorTag ?? _humanCustomization.ArmorColorTags[0];
			SecondaryColorTag = SecondaryColorTag ?? _humanCustomization.ArmorSecondaryColorTags[0];
			PatternTag = PatternTag ?? _humanCustomization.ArmorPatternsTags[0];
		}

		public void CopyFrom(CharacterIdentity identity, EmptyReplaceOperation emptyReplace)
		{
			Name = identity.Name;
			Sex = identity.Sex;
			VoiceProfileTag = identity.VoiceProfileTag;
			CountryTag = identity.CountryTag;
			FaceTag = identity.FaceTag;
			RaceTag = identity.RaceTag;
			HairTag = identity.HairTag;
			FacialHairTag = identity.FacialHairTag;
			HairColorTag = identity.HairColorTag;
			EyeColorTag = identity.EyeColorTag;
			PrimaryColorTag = identity.PrimaryColorTag;
			SecondaryColorTag = identity.SecondaryColorTag;
			PatternTag = identity.PatternTag;
			// The fill runs after the whole copy, so it only replaces fields that were null in the
			// source.
			switch (emptyReplace)
			{
			case EmptyReplaceOperation.Default:
				InitSharedTags();
				InitEmptySettingsWithDefault();
				break;
			case EmptyReplaceOperation.Random:
				InitSharedTags();
				InitEmptySettingsWithRandom();
				break;
			}
		}

		[SerializeCallback(Kind = SerializationCallback.PostRead)]
		private void PostRead(SerializedObjectData obj)
		{
			// Saves written at version 5 or later are taken as complete; only older saves get
			// their missing tags filled.
			if (obj.SerializedVersion >= 5)
			{
				return;
			}
			InitSharedTags();
			if (HairTag == null)
			{
				HairTag = _humanCustomization.HairTags[0];
			}
			if (PrimaryColorTag == null)
			{
				PrimaryColorTag = _humanCustomization.ArmorColorTags[0];
			}
			if (SecondaryColorTag == null)
			{
				SecondaryColorTag = _humanCustomization.ArmorSecondaryColorTags[0];
			}
			if (PatternTag == null)
			{
				PatternTag = _humanCustomization.ArmorPatternsTags[0];
			}
			if (FacialHairTag == null)
			{
				FacialHairTag = _humanCustomization.FacialHairTags[0];
			}
			if (HairColorTag == null)
			{
				HairColorTag = _humanCustomization.RandomSoldiersHairColorTags.GetRandomElement();
			}
			if (EyeColorTag == null)
			{
				EyeColorTag = _humanCustomization.EyeColorTags.GetRandomElement();
			}
			if (RaceTag == null)
			{
				// Older saves stored race as an integer member named Race. A positive value is
				// taken as a 1-based index, so Race 2 gives RaceTags[1]. Zero, a negative value or
				// a missing member gives a random human race.
				if (obj.ReadMember<int>(out var val, "Race"))
				{
					if (val > 0)
					{
						RaceTag = _humanCustomization.RaceTags[val - 1];
					}
					else
					{
						RaceTag = _humanCustomization.HumanRaceTags.ToList().GetRandomElement();
					}
				}
				else
				{
					RaceTag = _humanCustomization.HumanRaceTags.ToList().GetRandomElement();
				}
			}
		}

		[ConsoleCommand(Command="load_customization", Description="Load customization from predifined soldiers customization")]
		public static void LoadCustomization(IConsole console, params string[] parameters)
		{
			GeoLevelController levelController = GeoLevelController._ConsoleGetLevelController();
			string name = string.Join(" ", parameters);
			// Joins the words with spaces and compares them with stored names whose double quotes
			// have been turned into single quotes. For example, the arguments Alpha, 'X' and Bravo
			// match a stored name Alpha "X" Bravo.
			CharacterIdentity characterIdentity = GameUtl.GameComponent<DefRepository>().GetAllDefs<CustomSoldierDbDef>().SelectMany((CustomSoldierDbDef s) => s.Soldiers).ToList()
				.FirstOrDefault((CharacterIdentity s) => s.Name.Replace('"', '\'') == name);
			if (characterIdentity == null)
			{
				throw new ConsoleCommandException("No soldier identity found with name '" + name + "'");
			}
			if (levelController.View.CurrentViewState is IUIStateSelectedCharacter iUIStateSelectedCharacter)
			{
				// Default fills any field the predefined soldier leaves empty before the view is
				// refreshed.
				iUIStateSelectedCharacter.SelectedCharacter.Identity.CopyFrom(characterIdentity, EmptyReplaceOperation.Default);
				iUIStateSelectedCharacter.RefresSelectedCharacter();
				return;
			}
			throw new ConsoleCommandException("Not in soldier selection state!");
		}
	}
}
