/*
 * Turns a plot asset into concrete parcel choices for one map. Tags come from the generation data
 * plus each tags provider. Each parcel position then keeps only the variants sharing the most tags
 * with that set. One of those variants is picked by weight, and a random angle is drawn from the
 * allowed rotations. GenerateInstanceData builds a fresh choice from this. ValidateInstanceData
 * re-checks stored choices against the current tags and replaces any parcel whose def or rotation
 * no longer fits. The same Random is threaded through every pick, so the order of calls affects
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.SceneObjectIds;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Game;
using UnityEngine;
using Random = System.Random;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(menuName = "Defs/Levels/MapGeneration/MapPlot", fileName = "MapPlotDef")]
	public class MapPlotDef : BaseDef
	{
		public SceneReference Scene;
		public LevelSceneDef LevelSceneDef;
		public Bounds PlayableArea;
		public List<MapParcelPosition> ParcelPositions;
		public List<TagsProviderDef> TagsProviders;
		public List<MissionTagDef> MissionTags;
		[Tooltip("Sets whether the scenes should be included into the build.")]
		public MapPlotBuildDirective IncludeInBuildScenes;
		[Header("Resource Crates")]
		public RangeDataInt ResourceCratesCount;
		public ResourceCrateDeployInfo[] ResourceCratesDeployInfos;

		/// <summary>
		/// Checks the asset's data each time Unity enables it.
		/// </summary>
		protected void OnEnable()
		{
			base.OnEnable();
			ValidateData();
		}

		/// <summary>
		/// Only logs problems and changes nothing. If either list is null, it skips every check.
		/// </summary>
		public void ValidateData()
		{
			if (ParcelPositions == null || ResourceCratesDeployInfos == null)
				return;

			foreach (var parcelPos in ParcelPositions)
				parcelPos.Validate();
			for (var i = 0; i < ResourceCratesDeployInfos.Length; i++)
				if (ResourceCratesDeployInfos[i].CrateDef == null)
					Debug.LogError(name + " " + nameof(ResourceCratesDeployInfos) + " at " + i + " has CrateDef set to null!", this);
			if (ResourceCratesDeployInfos.Length > 0 && ResourceCratesDeployInfos.All(info => info.SpawnWeight == 0))
				Debug.LogError(name + "'s ResourceCratesDeployInfos have all SpawnWeight set to 0!", this);
		}

		/// <summary>
		/// A parcel instance is left as it is when its def is still among the best-matching
		/// variants and its angle is allowed. Otherwise it is re-rolled. Instances whose position
		/// id is not found are kept.
		/// </summary>
		public void ValidateInstanceData(MapPlotInstanceData instanceData, MapPlotGenerationData plotGen, Random rng)
		{
			var instanceTags = GetEffectiveTags(plotGen).ToList();
			for (var i = 0; i < instanceData.ParcelInstances.Count; i++)
			{
				var parcelInstance = instanceData.ParcelInstances[i];
				var parcelPosition = FindParcelPosition(parcelInstance.MapParcelPositionId);
				if (parcelPosition == null)
					continue;

				var overrideParcelInstance = GetOverrideParcelInstance(parcelPosition, parcelInstance, instanceTags, rng);
				if (overrideParcelInstance != null)
					instanceData.ParcelInstances[i] = overrideParcelInstance;
			}
		}

		/// <summary>
		/// Positions that end up with no variant are logged and left out, so the result may hold
		/// fewer instances than ParcelPositions.
		/// </summary>
		public MapPlotInstanceData GenerateInstanceData(MapPlotGenerationData plotGen, Random rng)
		{
			var plotInstance = new MapPlotInstanceData { MapPlotDef = this };
			var instanceTags = GetEffectiveTags(plotGen).ToList();

			foreach (var parcelPos in ParcelPositions)
			{
				var parcelInstanceData = GetParcelInstanceData(parcelPos, instanceTags, rng);
				if (parcelInstanceData != null)
					plotInstance.ParcelInstances.Add(parcelInstanceData);
			}

			return plotInstance;
		}

		/// <summary>
		/// Distinct uses the default, case-sensitive comparer, so "Night" and "night" both survive
		/// here. Matching against parcel tags later ignores case.
		/// </summary>
		public IEnumerable<string> GetEffectiveTags(MapPlotGenerationData plotGen)
		{
			var combinedTags = plotGen.Tags.Concat(TagsProviders.SelectMany(p => p.GetTags(plotGen)));
			return combinedTags.Distinct().ToList();
		}

		private MapParcelInstance GetParcelInstanceData(MapParcelPosition parcelPos, List<string> instanceTags, Random rng)
		{
			if (parcelPos.ParcelVariants.IsEmpty())
			{
				Debug.LogError($"Parcel position with Id {parcelPos.Id} has no parcel variants, at plot {name}", this);
				return null;
			}

			var parcelsWithMaxMatchingTags = GetParcelsWithMaxMatchingTags(parcelPos, instanceTags);
			if (parcelsWithMaxMatchingTags.IsEmpty())
			{
				Debug.LogError($"Parcel position with Id {parcelPos.Id} has no matching parcel variants for the required tags");
				return null;
			}

			return CreateMapParcelInstance(parcelPos, rng, parcelsWithMaxMatchingTags);
		}

		/// <summary>
		/// Uses the given variant rather than a weighted pick. Only the angle is random.
		/// </summary>
		public static MapParcelInstance CreateMapParcelInstance(MapParcelPosition parcelPos, Random rng, MapParcelVariant parcelVariant)
		{
			var validRotations = GetParcelValidRotations(parcelPos, parcelVariant);
			var angle = GetRandomAngle(validRotations, rng);
			return new MapParcelInstance
			{
				MapParcelDef = parcelVariant.ParcelDef,
				RotationDegrees = angle,
				MapParcelPositionId = parcelPos.Id,
			};
		}
		/// <summary>
		/// The weighted pick uses RandomWeight. The same rng is then used for the angle, so both
		/// draws come from one sequence.
		/// </summary>
		public static MapParcelInstance CreateMapParcelInstance(MapParcelPosition parcelPos, Random rng, List<MapParcelVariant> parcelsWithMaxMatchingTags)
		{
			var chosenParcel = parcelsWithMaxMatchingTags.WeightedRandomElement((v => (float)v.RandomWeight), rng);
			var validRotations = GetParcelValidRotations(parcelPos, chosenParcel);
			var angle = GetRandomAngle(validRotations, rng);
			
			return new MapParcelInstance
			{
				MapParcelDef = chosenParcel.ParcelDef,
				RotationDegrees = angle,
				MapParcelPositionId = parcelPos.Id,
			};
		}

		/// <summary>
		/// A variant's own rotations override the position's, unless the variant's are None.
		/// </summary>
		private static Rotations GetParcelValidRotations(MapParcelPosition parcelPos, MapParcelVariant chosen)
		{
			return chosen.ValidRotations != Rotations.None
				? chosen.ValidRotations
				: parcelPos.ValidRotations;
		}

		public MapParcelPosition FindParcelPosition(SceneObjectId id)
		{
			return ParcelPositions.FirstOrDefault(pp => pp.Id == id);
		}

		/// <summary>
		/// Ranks variants by how many of their tags appear in instanceTags, ignoring case. GroupBy
		/// keeps the order of first occurrence, so the first group holds the highest count. For
		/// example, variants with 2, 1 and 2 matches give the two 2-match variants. An empty
		/// variant list throws.
		/// </summary>
		private static List<MapParcelVariant> GetParcelsWithMaxMatchingTags(MapParcelPosition parcelPos, List<string> instanceTags)
		{
			var variantsGroupedByMatchingTags = parcelPos.ParcelVariants
				.Select(variant => new
				{
					variant,
					matching = variant.ParcelDef.Tags.Count(t => instanceTags.Contains(t, StringComparer.OrdinalIgnoreCase))
				})
				.OrderByDescending(v => v.matching)
				.GroupBy(v => v.matching)
				.Select(n => n)
				.FirstOrDefault()
				?? throw new InvalidOperationException();

			return variantsGroupedByMatchingTags.Select(a => a.variant).ToList();
		}

		private MapParcelInstance GetOverrideParcelInstance(MapParcelPosition parcelPos, MapParcelInstance parcel, List<string> instanceTags, Random rng)
		{
			var parcelsWithMaxMatchingTags = GetParcelsWithMaxMatchingTags(parcelPos, instanceTags);
			var variant = parcelsWithMaxMatchingTags.FirstOrDefault(pv => pv.ParcelDef == parcel.MapParcelDef);
			if (variant != null)
			{
				var validRotations = GetParcelValidRotations(parcelPos, variant);
				if (IsValidRotation(parcel.RotationDegrees, validRotations))
					return null;
			}

			return CreateMapParcelInstance(parcelPos, rng, parcelsWithMaxMatchingTags);
		}

		/// <summary>
		/// Picks uniformly among the set bits 0 to 3. Each bit index i maps to i * 90 degrees.
		/// Example: rot has bits 1 and 3 and pick is 1. The walk adds 90 at i=0, 180 at i=1 and 270
		/// at i=2, then breaks at i=3, giving 270. With None, Next(0) yields 0, the loop runs out
		/// at 360, and the modulo returns 0.
		/// </summary>
		private static float GetRandomAngle(Rotations rot, Random rng)
		{
			var setBitCount = Global.CountSetBits((ulong)rot);
			var pick = rng.Next(setBitCount);
			var angle = 0f;
			var setBitIndex = 0;
			for (var i = 0; i < 4; i++)
			{
				if ((rot & (Rotations)(1 << i)) != 0 && setBitIndex++ == pick)
					break;
				angle += 90f;
			}
			return angle % 360f;
		}

		/// <summary>
		/// The 0-angle/None case matches what GetRandomAngle returns for None. Otherwise the angle
		/// is rounded to a quarter-turn index, so 270 checks bit 3.
		/// </summary>
		private bool IsValidRotation(float angle, Rotations rot)
		{
			if (angle == 0 && rot == 0)
				return true;

			var index = Mathf.RoundToInt(angle / 90);
			return (rot & (Rotations)(1 << index)) != 0;
		}

		/// <summary>
		/// The box starts as a zero-size box at the first position's centre, even when that
		/// position is fake. It then grows to include every non-fake position. An empty list gives
		/// default bounds.
		/// </summary>
		public static Bounds GetParcelBounds(List<MapParcelPosition> mpps)
		{
			if (mpps.Count <= 0)
				return default;

			var boundsFirst = mpps[0].GetBounds();
			var parcelBounds = new Bounds(boundsFirst.center, Vector3.zero);
			foreach (var parcel in mpps)
			{
				if (parcel.Fake)
					continue;

				var bounds = parcel.GetBounds();
				parcelBounds.Encapsulate(bounds);
			}

			return parcelBounds;
		}

		public Bounds GetParcelBounds()
		{
			return GetParcelBounds(ParcelPositions);
		}
		
		/// <summary>
		/// The query runs lazily. With includeFake false, it drops fake positions and variants
		/// whose ParcelDef has EmptyBounds set. Variants with a null def or an empty scene path are
		/// always skipped.
		/// </summary>
		public IEnumerable<string> GetParcelScenePaths(bool includeFake)
		{
			return ParcelPositions.Where(parcelPos => includeFake || !parcelPos.Fake)
				.SelectMany(parcelPos => parcelPos.ParcelVariants, (parcelPos, parcelVariant) => new
				{
					parcelPos,
					parcelVariant,
				})
				.Where(a => a.parcelVariant?.ParcelDef?.Scene.ScenePath.IsNullOrEmpty() == false &&
				            (includeFake || a.parcelVariant?.ParcelDef?.EmptyBounds == false))
				.Select(a => a.parcelVariant.ParcelDef.Scene.ScenePath)
				.Distinct()
			;
		}
		

		/// <summary>
		/// The plot's own scene comes first, followed by the distinct parcel scenes, including
		/// fakes.
		/// </summary>
		public List<string> GetScenePaths()
		{
			var result = new List<string> { Scene.ScenePath };
			result.AddRange(GetParcelScenePaths(true));
			return result;
		}

		[Header("Dark Volumes")]
		public float DarkVolumesHeight = 4f;
		
		/// <summary>
		/// Pairs a crate def with a spawn weight. ValidateData logs an error for a null def, and
		/// for a non-empty list whose weights are all zero.
		/// </summary>
		[Serializable]
		public struct ResourceCrateDeployInfo
		{
			public ResourceCrateDef CrateDef;
			public int SpawnWeight;
		}
	}
	
	/// <summary>
	/// The generated result for one plot: the plot def plus one chosen parcel per filled position.
	/// </summary>
	[Serializable]
	[SerializeType(Embedded = true, SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class MapPlotInstanceData
	{
		public MapPlotDef MapPlotDef;
		public List<MapParcelInstance> ParcelInstances = new List<MapParcelInstance>();
	}

	[CreateAssetMenu(menuName = "Defs/Levels/MapGeneration/TimeIntervalTagsDef", fileName = "TimeIntervalTagsDef")]
	public class TimeIntervalTagsDef : TagsProviderDef
	{
		public List<TimeIntervalTagsData> Intervals;

		/// <summary>
		/// The first interval in list order that contains the time wins. No match gives an empty
		/// sequence.
		/// </summary>
		public IEnumerable<string> GetTagsByDateTime(DateTime time)
		{
			foreach (var data in Intervals)
			{
				if (data.Contains(time))
					return data.Tags;
			}

			return Global.Enumerate(Array.Empty<string>());
		}

		/// <summary>
		/// The parameter must be MapPlotGenerationData; anything else fails the cast.
		/// </summary>
		public override IEnumerable<string> GetTags(object param)
		{
			var time = (DateTime)((MapPlotGenerationData)param).LocalTime;
			return GetTagsByDateTime(time);
		}
	}

	[Serializable]
	public class TimeIntervalTagsData
	{
		public UnityDateTime TimeStart;
		public UnityDateTime TimeEnd;
		public List<string> Tags;

		public bool Contains(DateTime time) => time.Between(TimeStart.dateTime, TimeEnd.dateTime);
	}
}
