/*
 * Asset describing a base facility: its view, tactical map parcel, geoscape components, costs,
 * build time and layout flags. Tiles use facility-local grid coordinates, with the facility
 * covering (0,0) to (Size-1,Size-1). Buildable tiles and entrances are computed on first read and
 * cached, either from the override lists or from the ring of tiles bordering the facility. Without
 * an override, entrances reuse the buildable tiles.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using UnityEngine;

namespace PhoenixPoint.Common.Entities;

[CreateAssetMenu(fileName = "PhoenixFacilityDef", menuName = "Defs/Entities/Phoenix Bases/PhoenixFacilityDef")]
[SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
public class PhoenixFacilityDef : BaseDef
{
	public ViewElementDef ViewElementDef;

	public GameObject ViewElementPrefab;

	[Tooltip("Tactical:")]
	public MapParcelDef ParcelDef;

	[Tooltip("Additional parcel offet for when generating tactical map. This is useful when the actual parcel is not same size as the facility in Geoscape")]
	public Vector2 ParcelGridOffset;

	[Header("Geoscape:")]
	public GeoFacilityComponentDef[] GeoFacilityComponentDefs;

	public ResourcePack ResourceCost;

	public int PowerCost;

	public float ConstructionTimeDays = 1f;

	public bool FunctionWhenDamaged;

	public bool CannotDemolish;

	[Tooltip("Facilities with lower power priority will be powered first")]
	public int PowerRoutingPriority;

	[Tooltip("Indicate if this is used for lower level placement.")]
	public bool IsLowerLevel;

	[Tooltip("Indicates if this is taking both levels.")]
	public bool IsBothLevel;

	[Tooltip("For corridors, indicates there is a slot at upper level.")]
	public bool HasUpperLevelSlot;

	[Tooltip("For Access Lift(mainly), reorient the building to point at the nearest corridor.")]
	public bool ReorientToNearestEntrance;

	[Tooltip("Override which tiles will be buildable (default is every tile next to the facility)")]
	public List<Vector2Int> OverrideBuildableTiles;

	[Tooltip("Override Which tiles around are connections to other facilities.")]
	public List<Vector2Int> OverrideEntrances;

	[Tooltip("Tile size of the facility wall (1= 1x1, 2= 2x2). This is only used for placement in layout.")]
	public int Size = 1;

	[System.NonSerialized]
	private List<Vector2Int> _buildableTiles;

	[System.NonSerialized]
	private List<Vector2Int> _entrances;

	[System.NonSerialized]
	private List<Vector2Int> _facilityTiles;

	/// <summary>
	/// Computed once and cached in a non-serialized field, so later changes to Size or to the
	/// override list are not reflected.
	/// </summary>
	public ICollection<Vector2Int> BuildableTiles
	{
		get
		{
			if (_buildableTiles == null)
			{
				_buildableTiles = new List<Vector2Int>();
				GetBuildableTiles(_buildableTiles);
			}
			return _buildableTiles;
		}
	}

	public ICollection<Vector2Int> Entrances
	{
		get
		{
			if (_entrances == null)
			{
				_entrances = new List<Vector2Int>();
				GetEntrances(_entrances);
			}
			return _entrances;
		}
	}

	public ICollection<Vector2Int> FacilityTiles
	{
		get
		{
			if (_facilityTiles == null)
			{
				_facilityTiles = new List<Vector2Int>();
				GetFacilityTiles(_facilityTiles);
			}
			return _facilityTiles;
		}
	}

	/// <summary>
	/// Without an override, this adds the tiles directly beside each edge, without corners. For
	/// Size 2 the result is (-1,0), (-1,1), (2,0), (2,1), (0,-1), (1,-1), (0,2), (1,2); for Size 1
	/// it is the four neighbours of (0,0).
	/// </summary>
	private void GetBuildableTiles(List<Vector2Int> outTiles)
	{
		if (OverrideBuildableTiles?.Count > 0)
		{
			outTiles.AddRange(OverrideBuildableTiles);
			return;
		}
		for (int i = 0; i < Size; i++)
		{
			for (int j = 0; j < Size; j++)
			{
				if (i - 1 < 0)
				{
					outTiles.Add(new Vector2Int(i - 1, j));
				}
				if (i + 1 >= Size)
				{
					outTiles.Add(new Vector2Int(i + 1, j));
				}
				if (j - 1 < 0)
				{
					outTiles.Add(new Vector2Int(i, j - 1));
				}
				if (j + 1 >= Size)
				{
					outTiles.Add(new Vector2Int(i, j + 1));
				}
			}
		}
	}

	/// <summary>
	/// Entrances with no override reuse the buildable tiles.
	/// </summary>
	private void GetEntrances(List<Vector2Int> outTiles)
	{
		if (OverrideEntrances?.Count > 0)
		{
			outTiles.AddRange(OverrideEntrances);
		}
		else
		{
			outTiles.AddRange(BuildableTiles);
		}
	}

	private void GetFacilityTiles(List<Vector2Int> outTiles)
	{
		for (int i = 0; i < Size; i++)
		{
			for (int j = 0; j < Size; j++)
			{
				outTiles.Add(new Vector2Int(i, j));
			}
		}
	}

	/// <summary>
	/// Returns the first entry castable to TComponent, so a subclass also matches; returns null if
	/// none matches. The cast to Object uses Unity's equality, which also treats destroyed objects
	/// as null.
	/// </summary>
	public TComponent GetComponent<TComponent>() where TComponent : GeoFacilityComponentDef
	{
		for (int i = 0; i < GeoFacilityComponentDefs.Length; i++)
		{
			TComponent facilityComponent = GeoFacilityComponentDefs[i] as TComponent;
			if ((Object)facilityComponent != null)
			{
				return facilityComponent;
			}
		}
		return null;
	}

	/// <summary>
	/// Null entries are ignored. An error is logged when two entries share the same runtime type,
	/// since GetComponent would only ever return the first of them.
	/// </summary>
	public override void ValidateObject()
	{
		base.ValidateObject();
		IEnumerable<GeoFacilityComponentDef> componentDefs = GeoFacilityComponentDefs.Where((GeoFacilityComponentDef p) => p != null);
		if (componentDefs.Select((GeoFacilityComponentDef p) => p.GetType()).Distinct().Count() != componentDefs.Count())
		{
			Debug.LogError(base.name + " has GeoFacilityComponentDef items of same type! GeoFacilityComponentDefs must contain items of unique types!", this);
		}
	}
}
