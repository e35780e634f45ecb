/*
 * Describes a preset participant of a custom mission: its kind, its faction and the unique
 * characters it deploys. GenerateUniqueCharactersDeployData lazily yields deploy entries. It first
 * handles the fixed unique characters, which may be cloned so their name or identity can be
 * randomized. It then handles the difficulty-bound characters whose difficulty is at or below the
 * current one. Every entry is built by GenerateActorDeployData, which marks it unique and free,
 * unable to fail to spawn, and deployed with priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Defs;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[Serializable]
	public class CustomMissionParticipantData
	{
		/// <summary>
		/// This is an iterator, so no characters are generated and no runtime defs are created
		/// until the sequence is enumerated. Each new enumeration randomizes again.
		/// </summary>
		public IEnumerable<ActorDeployData> GenerateUniqueCharactersDeployData(int currentDifficultyIndex, GeoFaction faction, DefRepository defRepo, SharedData sharedData, FactionCharacterGenerator characterGenerator)
		{
			GameDifficultyLevelDef[] difficultyLevels = sharedData.DifficultyLevels;
			// Randomizing needs a faction and is skipped for the alien faction. Because of this
			// check, faction.Def is only read when faction is not null.
			bool canRandomize = faction != null && faction.Def.PPFactionDef != sharedData.AlienFactionDef;
			foreach (TacCharacterDef charDef in this.UniqueCharacters)
			{
				TacCharacterDef deployedDef = charDef;
				// The first TacticalActorDef in the character's component template; its game tags
				// decide vehicle, mutog and gender.
				TacticalActorDef actorDef = deployedDef.Data.ComponentSetTemplate.Components.OfType<TacticalActorDef>().FirstOrDefault<TacticalActorDef>();
				// Vehicles and mutogs always keep their authored def and name.
				if (canRandomize && !actorDef.GameTags.Contains(sharedData.SharedGameTags.VehicleTag) && !actorDef.GameTags.Contains(sharedData.SharedGameTags.MutogTag))
				{
					if (charDef.RandomizeName || charDef.RandomizeIdentity)
					{
						// The edits below go to a runtime def created from charDef instead of to
						// charDef itself. When neither flag is set, the authored def is yielded
						// unchanged.
						deployedDef = defRepo.CreateRuntimeDef<TacCharacterDef>(charDef);
					}
					if (charDef.RandomizeIdentity)
					{
						CharacterIdentity generatedIdentity = characterGenerator.GenerateRandomSoldierIdentity(faction, default(RandomIdentityOptions));
						// The identity's tags are merged into a copy of the def's existing tags
						// and then written back as an array.
						GameTagsList identityTags = new GameTagsList(deployedDef.Data.GameTags);
						generatedIdentity.ApplyGameTags(identityTags);
						deployedDef.Data.GameTags = identityTags.ToArray();
						// If the generated name is null or empty, the existing name is kept.
						deployedDef.Data.Name = (generatedIdentity.Name.IsNullOrEmpty() ? deployedDef.Data.Name : generatedIdentity.Name);
					}
					else if (charDef.RandomizeName)
					{
						// Used only for name-only randomizing: the sex is Female when the actor
						// def has the female tag, and Male otherwise, including when there is no
						// actor def.
						GeoCharacterSex sex = GeoCharacterSex.Male;
						if (actorDef != null)
						{
							sex = (actorDef.GameTags.Contains(sharedData.SharedGameTags.Genders.FemaleTag) ? GeoCharacterSex.Female : GeoCharacterSex.Male);
						}
						deployedDef.Data.Name = CharacterIdentity.GenerateRandomNameByFaction(faction.Def, sex);
					}
				}
				yield return this.GenerateActorDeployData(deployedDef);
			}
			foreach (CustomMissionParticipantData.CharactersByDifficultyBind bind in this.UniqueCharactersByDifficulty)
			{
				// Example: with difficulty levels [A, B, C] and current index 1, binds for A
				// (index 0) and B (index 1) are yielded and C (index 2) is skipped. These
				// characters are never randomized.
				if (difficultyLevels.IndexOf(bind.Difficulty) <= currentDifficultyIndex)
				{
					yield return this.GenerateActorDeployData(bind.Character);
				}
			}
			yield break;
		}

		private ActorDeployData GenerateActorDeployData(TacCharacterDef characterData)
		{
			return new ActorDeployData(characterData)
			{
				CanBeInitialDeployment = true,
				Unique = true,
				DeployCost = 0f,
				ChanceWeight = 1f,
				CanFailToSpawn = false,
				DeployWithPriority = true
			};
		}

		public TacMissionParticipant ParticipantKind;

		public PPFactionDef FactionDef;

		[SerializeField]
		private TacCharacterDef[] UniqueCharacters;

		[SerializeField]
		private CustomMissionParticipantData.CharactersByDifficultyBind[] UniqueCharactersByDifficulty;

		public bool GenerateGeoCharacters = true;

		[Serializable]
		public struct CharactersByDifficultyBind
		{
			public GameDifficultyLevelDef Difficulty;

			public TacCharacterDef Character;
		}
	}
}
