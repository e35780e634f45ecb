/*
 * Holds per-difficulty settings edited as an asset: starting squad, storage and resources,
 * recruitment parameters, a base DifficultyRating and several SDI amounts. Code reads the SDI
 * amounts through the ...Value properties, which replace the -1 placeholder with DifficultyRating.
 * It reads the six starting resource amounts as one ResourcePack built on first access.
 */
using System;
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Core;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
	[CreateAssetMenu(fileName = nameof(GameDifficultyLevelDef),
		menuName = "Defs/Levels/Difficulty/GameDifficultyLevel")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class GameDifficultyLevelDef : BaseDef
	{
		/// <summary>
		/// NonSerialized, so after load the field is null and the pack is built from the Starting
		/// fields on the next read instead of being stored with the asset.
		/// </summary>
		[NonSerialized]
		private ResourcePack _startingResources;

		public ResourcePack StartingResources
		{
			get
			{
				// Built only once: edits to the Starting fields after the first read are not
				// reflected in the cached pack.
				if (_startingResources == null)
				{
					_startingResources = new ResourcePack(new[]
					{
						new ResourceUnit(ResourceType.Supplies, StartingSupplies),
						new ResourceUnit(ResourceType.Materials, StartingMaterials),
						new ResourceUnit(ResourceType.Tech, StartingTech),
						new ResourceUnit(ResourceType.AICore1, StartingAICore1),
						new ResourceUnit(ResourceType.AICore2, StartingAICore2),
						new ResourceUnit(ResourceType.AICore3, StartingAICore3),
					});
				}

				return _startingResources;
			}
		}

		[HideInInspector]
		public float SDIPerDayValue => SDIPerDay == -1 ? DifficultyRating : SDIPerDay;

		[HideInInspector]
		public float SDIPerDestroyedHavenValue => SDIPerDestroyedHaven == -1 ? DifficultyRating : SDIPerDestroyedHaven;

		[HideInInspector]
		public float SDIPerDestroyedPhoenixBaseValue => SDIPerDestroyedPhoenix == -1 ? DifficultyRating : SDIPerDestroyedPhoenix;

		[HideInInspector]
		public float SDIWhenSpawnedValue => SDIWhenSpawned == -1 ? DifficultyRating : SDIWhenSpawned;

		[HideInInspector]
		public float SDIWhenDestroyedValue => SDIWhenDestroyed == -1 ? DifficultyRating : SDIWhenDestroyed;

		[Header("Difficulty Parameters")]
		[Tooltip("Base multiplier for this difficulty")]
		public float DifficultyRating = 0;
		public float RecruitmentPriceModifier = 1;

		[Header("Starting Phoenix Point params")]
		[Tooltip("Phoenix point starting squad by difficulty")]
		public TacUnitClassDef[] StartingSquadTemplate;
		public CharacterGenerationParams StartingSquadGenerationParams;
		public ItemUnit[] StartingStorage;

		[Header("Recruitment params")]
		public CharacterGenerationParams RecruitsGenerationParams;

		[Header("Resources")]
		[Header("Starting Resources:")]
		public float StartingSupplies;
		public float StartingMaterials;
		public float StartingTech;
		public float StartingAICore1;
		public float StartingAICore2;
		public float StartingAICore3;

		[Header("SDI - Do not use those directly in code, those are just editor only!!!")]
		[Tooltip("If -1, will use the value from Difficulty Rating")]
		public float SDIPerDay = -1;
		[Tooltip("If -1, will use the value from Difficulty Rating")]
		public float SDIPerDestroyedHaven = -1;
		[Tooltip("If -1, will use the value from Difficulty Rating")]
		public float SDIPerDestroyedPhoenix = -1;
		[Tooltip("If -1, will use the value from Difficulty Rating")]
		public float SDIWhenSpawned = -1;
		[Tooltip("If -1, will use the value from Difficulty Rating")]
		public float SDIWhenDestroyed = -1;

		[Tooltip("From easiest to hardest: 1-1000")]
		public int Order = 1;

		[Header("UI")]
		public LocalizedTextBind Name;
		public LocalizedTextBind Description;
	}
}
