/*
 * Builds a randomized base layout from a list of facilities and a rock count. The global Unity
 * random state is seeded first and the entrance is placed. The facility list is then shuffled and
 * placed one entry at a time, and blocked rock tiles are scattered over what is left.
 * PhoenixFacilityData pairs each facility def with the health it starts with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.UI;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases
{
	/// <summary>
	/// Template describing facilities placed when generating a <see cref="T:PhoenixPoint.Geoscape.Entities.Sites.GeoPhoenixBase" />.
	/// </summary>
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	[Serializable]
	public class GeoPhoenixBaseTemplate
	{
		public GeoPhoenixBaseLayout CreateBaseLayout(GeoPhoenixBaseLayoutDef layoutDef, int randomSeed)
		{
			// Reseeds UnityEngine.Random's shared state, so every later call to it anywhere in the
			// game continues from this seed too.
			UnityEngine.Random.InitState(randomSeed);

			PhoenixBaseLayoutEdge edge = PhoenixBaseLayoutEdge.Bottom;

			GeoPhoenixBaseLayout geoPhoenixBaseLayout = new GeoPhoenixBaseLayout(layoutDef, edge);
			geoPhoenixBaseLayout.PlaceBaseEntrance(geoPhoenixBaseLayout.GetBuildableTiles().GetRandomElement(null));
			// Works on a copy made by ToList, so the template's own list is left untouched.
			IList<GeoPhoenixBaseTemplate.PhoenixFacilityData> facilitiesToPlace = this.FacilityData.ToList<PhoenixFacilityData>().Shuffle<GeoPhoenixBaseTemplate.PhoenixFacilityData>();

			// NOTE: Need to place larger facilities before the smaller so they don't fill up all the space
			List<Vector2Int> buildableTiles = new List<Vector2Int>();
			while (facilitiesToPlace.Count > 0)
			{
				GeoPhoenixBaseTemplate.PhoenixFacilityData phoenixFacilityData;

				IEnumerable<GeoPhoenixBaseTemplate.PhoenixFacilityData> largeFacilities = from f in facilitiesToPlace
				where f.FacilityDef.Size > 1
				select f;
				if (largeFacilities.Any<GeoPhoenixBaseTemplate.PhoenixFacilityData>())
				{
					phoenixFacilityData = largeFacilities.First<GeoPhoenixBaseTemplate.PhoenixFacilityData>();
				}
				else
				{
					// With no large facility left, the last entry of the shuffled list is taken;
					// either pick is removed at the end of the loop.
					phoenixFacilityData = facilitiesToPlace.Last<GeoPhoenixBaseTemplate.PhoenixFacilityData>();
				}

				buildableTiles.Clear();
				geoPhoenixBaseLayout.GetBuildableTilesForFacility(phoenixFacilityData.FacilityDef, buildableTiles);
				// A facility with no fitting tile is only logged; it is still removed below, so
				// the loop ends after one pass per entry.
				if (buildableTiles.Count == 0)
				{
					Debug.LogError("No tiles available for placing facility " + phoenixFacilityData.FacilityDef.name + "!");
				}
				else
				{
					Vector2Int facilityTile = buildableTiles.GetRandomElement(null);
					GeoPhoenixFacility geoPhoenixFacility = geoPhoenixBaseLayout.PlaceFacility(phoenixFacilityData.FacilityDef, facilityTile, false, PhoenixBaseLayoutRotation.Rot0);
					// Example: StartingHealth 60 damages the new facility by 40, leaving it at 60.
					if (phoenixFacilityData.StartingHealth < 100)
					{
						geoPhoenixFacility.DamageFacility(100 - phoenixFacilityData.StartingHealth);
					}
				}

				facilitiesToPlace.Remove(phoenixFacilityData);
			}
			// The rock count is drawn from the BlockedTiles range, 2 to 4 by default; placement
			// stops early once no rock tile remains.
			int rockCount = this.BlockedTiles.RandomValue();
			for (int rockIndex = 0; rockIndex < rockCount; rockIndex++)
			{
				ICollection<Vector2Int> rockPlacableTiles = geoPhoenixBaseLayout.GetRockPlacableTiles();
				if (rockPlacableTiles.Count<Vector2Int>() == 0)
				{
					Debug.LogWarning("No place left to place rock in phoenix base!");
					break;
				}
				geoPhoenixBaseLayout.PlaceRock(rockPlacableTiles.GetRandomElement(null));
			}
			return geoPhoenixBaseLayout;
		}

		public List<GeoPhoenixBaseTemplate.PhoenixFacilityData> FacilityData = new List<GeoPhoenixBaseTemplate.PhoenixFacilityData>();

		/// <summary>
		/// Range of random tiles to be blocked by small rock.
		/// </summary>
		public RangeDataInt BlockedTiles = new RangeDataInt(2, 4);

		[Tooltip("Chance to spawn corridor instead of a facility 100 is 100%")]
		public int CorridorChance = 25;

		[Tooltip("Maximum amount of tiles use for corridors")]
		public int MaxCorridors = 4;

		public LocalizedTextBind Name;

		public LocalizedTextBind Motto;

		[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
		[Serializable]
		public class PhoenixFacilityData
		{
			public PhoenixFacilityDef FacilityDef;

			/// <summary>
			/// Percent of full health; values below 100 are applied as damage right after
			/// placement.
			/// </summary>
			[Range(0f, 100f)]
			public int StartingHealth = 100;
		}
	}
}
