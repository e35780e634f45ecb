/*
 * Builds a Phoenix base map from the scene it is loaded into. The placeholder parcel markers under
 * the navigable root measure the tile size and the overall plot bounds. Those markers, and any
 * under the fakes root, are then destroyed. Each facility and fake from the layout becomes a new
 * parcel object with a single fixed rotation, placed on the grid inside those bounds. The
 * resulting instance list can then be passed to AssignStructuralTargetsFacilityID, which copies
 * facility id and integrity onto structural targets. The GeneratePlot override does no work and
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Levels;
using Base.Levels.SceneObjectIds;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	public class PhoenixBasePlotGenerationDef : PlotGenerationDef
	{
		public override bool GeneratePlot(TacMissionData tacMissionData, MapPlot plot)
		{
			return false;
		}

		/// <summary>
		/// Each parcel gets exactly one variant with one rotation bit, so the angle drawn is always
		/// Rotation * 90. For example, Rotation 2 sets bit 2 and yields 180. The rng is still
		/// advanced once per parcel. An invalid ParcelPosId throws.
		/// </summary>
		private static List<MapParcelInstance> PlaceParcels(Random random, Transform parcelsRoot, MapPlot plot, List<PhoenixBaseFacilityData> parcels, Bounds plotBounds, int tileSize, bool fake)
		{
			var result = new List<MapParcelInstance>();
			for (var i = 0; i < parcels.Count; i++)
			{
				var parcel = parcels[i];
				if (!parcel.ParcelPosId.IsValid)
					throw new InvalidOperationException($"Invalid parcel position id for facility: {parcel.ParcelDef} FacilityID: {parcel.FacilityID}");

				// Create Parcel Position
				var parcelObj = new GameObject();
				SceneObjectIdsComponent.CreateIdForObject(parcelObj, parcel.ParcelPosId);
				
				// Grid y maps to world z, and the half-tile shift moves from the tile centre to
				// its corner. Example: grid (2,3) with tile size 12 gives x = min.x + 18 and z =
				// max.z - 30. Non-corridor parcels are raised by 4.8.
				var tileLocalPos = (Vector3)parcel.GridPosition;
				var localTopLeft = new Vector3(tileLocalPos.x - 0.5f, 0, tileLocalPos.y - 0.5f) * tileSize;
				parcelObj.transform.position = new Vector3(plotBounds.min.x + localTopLeft.x, plotBounds.min.y + localTopLeft.y + (parcel.IsCorridorLevel ? 0.0f : 4.8f), plotBounds.max.z - localTopLeft.z);
				parcelObj.name = parcel.ParcelDef.Scene.SceneName;
				parcelObj.transform.parent = parcelsRoot;
				var parcelComp = parcelObj.AddComponent<MapParcelPositionComponent>();
				// Shifting 1 by Rotation yields a Rotations value with exactly one bit set.
				parcelComp.ParcelPosition.ValidRotations = (Rotations)(1 << (int)parcel.Rotation);
				
				var variant = new MapParcelVariant
				{
					ParcelDef = parcel.ParcelDef,
					ValidRotations = parcelComp.ParcelPosition.ValidRotations,
				};
				parcelComp.ParcelPosition.ParcelVariants = new[] { variant };

				var parcelPos = new MapParcelPosition
				{
					Id = parcel.ParcelPosId,
				};
				parcelPos.Validate();
				parcelPos.Position = parcelObj.transform.position;
				parcelPos.Fake = fake;

				parcelComp.ParcelPosition.Fake = fake;
				parcelComp.ParcelPosition.Id = parcelPos.Id;
				parcelComp.ParcelPosition.Position = parcelPos.Position;

				var instance = MapPlotDef.CreateMapParcelInstance(parcelPos, random, variant);
				result.Add(instance);
			}

			return result;
		}

		/// <summary>
		/// Returns null, after a log, when the navigable root is missing, when there are no
		/// placeholders, or when a placeholder has no variants. Tile size is the x size of the
		/// first placeholder's bounds, truncated to an int.
		/// </summary>
		public static MapPlotInstanceData GeneratePlotInCurrentScene(PhoenixBaseLayoutData layout, MapPlot plot, Random random)
		{
			var parcelsRoot = GameObject.Find(NavMeshMap.NavigableRootPath)?.transform;
			var fakesRoot = GameObject.Find(NavMeshMap.FakesPath)?.transform;
			
			if (parcelsRoot == null)
			{
				Debug.LogWarning($"GeneratePlot: Can't find parcels root at '{NavMeshMap.NavigableRootPath}'. Quitting...");
				return null;
			}

			// check for variants
			var placeholroderParcels = parcelsRoot.GetComponentsInChildren<MapParcelPositionComponent>();
			if (placeholroderParcels.Length <= 0)
			{
				Debug.LogWarning("GeneratePlot: No placeholder parcels on scene, can't determine map origin. Quitting...");
				return null;
			}

			// adjust overall bounds according to variants
			if (!GetBoundsOfParcel(placeholroderParcels[0], out var parcelBounds))
				return null;

			var tileSize = (int)parcelBounds.size.x;
			Debug.Log($"GeneratePlot: Facility Tile Size: {tileSize}");

			var plotBounds = parcelBounds;

			for (int i = 1; i < placeholroderParcels.Length; i++)
			{
				if (!GetBoundsOfParcel(placeholroderParcels[i], out var otherParcelBounds))
					return null;

				plotBounds.Encapsulate(otherParcelBounds);
			}

			Debug.Log($"GeneratePlot: Plot Size: {plotBounds.size}");

			// cleanup
			DestroyParcels(placeholroderParcels);
			// The placeholders are removed before new parcels are created under the same roots, so
			// later searches do not find them.
			if (fakesRoot)
				DestroyParcels(fakesRoot.GetComponentsInChildren<MapParcelPositionComponent>());
			else
				Debug.LogWarning($"GeneratePlot: Can't find fakes root at '{NavMeshMap.FakesPath}'. Quitting...");

			// plot result
			var result = new MapPlotInstanceData
			{
				MapPlotDef = plot.MapPlotDef
			};

			// generate parcels
			var facilityParcels = PlaceParcels(random, parcelsRoot, plot, layout.Facilities, plotBounds, (int)parcelBounds.size.x, false);
			result.ParcelInstances.AddRange(facilityParcels);

			var fakeParcels = PlaceParcels(random, fakesRoot, plot, layout.Fakes, plotBounds, (int)parcelBounds.size.x, true);
			result.ParcelInstances.AddRange(fakeParcels);

			Debug.Log("GeneratePlot: Done generating Phoenix Base Plot.");
			return result;
		}

		/// <summary>
		/// Only parcels whose TargetInPlot holds structural targets are handled. The parcel's scene
		/// id is matched against the layout's facilities, so fakes and unmatched parcels are
		/// skipped. Every target in a matched parcel gets that facility's id and its Integrity as
		/// the starting health ratio.
		/// </summary>
		public static void AssignStructuralTargetsFacilityID(PhoenixBaseLayoutData layout, IEnumerable<MapParcelInstance> parcels)
		{
			foreach (var parcel in parcels)
			{
				var structTargets = parcel.TargetInPlot.gameObject.GetComponentsInChildren<StructuralTargetDeployment>();
				if (structTargets.Length == 0)
					continue;

				var sceneId = SceneObjectIdsComponent.GetIdInScene(parcel.TargetInPlot.gameObject, parcel.TargetInPlot.gameObject.scene, false);

				var layoutParcel = layout.Facilities.FirstOrDefault(f => f.ParcelPosId == sceneId);
				if (layoutParcel == null)
					continue;

				foreach (var target in structTargets)
				{
					target.FacilityID = (int)layoutParcel.FacilityID;
					target.StartingHealthRatio = layoutParcel.Integrity;
				}
			}
		}

		/// <summary>
		/// Measures with the first variant's def bounds, moved from local space by the marker's
		/// world position.
		/// </summary>
		private static bool GetBoundsOfParcel(MapParcelPositionComponent parcel, out Bounds parcelBounds)
		{
			var variants = parcel.ParcelPosition.ParcelVariants;
			if (variants.Length == 0)
			{
				Debug.LogWarning("GeneratePhoenixBasePlot: Found placeholder parcel with no variants");
				parcelBounds = default;
				return false;
			}

			parcelBounds = variants[0].ParcelDef.Bounds;
			parcelBounds.center += parcel.transform.position;
			return true;
		}

		/// <summary>
		/// The objects are unregistered from the scene id map first. Each object is then
		/// deactivated, because Unity's Destroy takes effect later in the frame.
		/// </summary>
		private static void DestroyParcels(MapParcelPositionComponent[] parcels)
		{
			SceneObjectIdsComponent.GetForScene(SceneManager.GetActiveScene(), false).RemoveObjects(parcels.Select(p=>p.gameObject));
			for (int i = parcels.Length - 1; i >= 0; i--)
			{
				var parcel = parcels[i];
				var parcelObj = parcel.gameObject;
				parcelObj.SetActive(false);
				Object.Destroy(parcel);
				Object.Destroy(parcelObj);
			}
		}
	}
}
