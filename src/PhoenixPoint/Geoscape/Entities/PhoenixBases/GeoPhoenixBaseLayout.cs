/*
 * Keeps the grid layout of a base: its placed facilities and corridors, its rock tiles, and the
 * tile sets derived from them that say where things can still go. Placement runs through
 * PlaceFacility or PlaceBaseEntrance into AddFacility. AddFacility assigns an id, rebuilds the
 * tile caches through UpdateLayoutCache and raises OnFacilityAdded; corridors around the new
 * facility are then refitted so their def and rotation match the occupied tiles beside them. The
 * caches (buildable, lower-level buildable, free, rock-placeable) are lists reused in place and
 * must be rebuilt after any change to facilities, rocks or a facility's destroyed state.
 * GenerateTacticalLayoutData turns the layout into PhoenixBaseLayoutData, adding generated
 * corridors and filler parcels for empty tile levels and for rings around the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Levels.SceneObjectIds;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases
{
  /// <summary>
  /// Serialized as version 2. Only the def, the entrance side, the id counter, the facilities and
  /// the rocks are saved; every tile cache is derived again from them.
  /// </summary>
  [SerializeType(Version = 2)]
  public class GeoPhoenixBaseLayout
  {
    /// <summary>
    /// Supplies the grid dimensions, the corridor variants, the entrance def, the default corridor
    /// and the filler parcel defs.
    /// </summary>
    [SerializeMember]
    private readonly GeoPhoenixBaseLayoutDef _def;
    [SerializeMember]
    private readonly PhoenixBaseLayoutEdge _baseEntranceSide;
    /// <summary>
    /// Last id handed out by AddFacility. It is pre-incremented, so the first id is 1, and 0 marks
    /// a facility without an id (RemoveFacility resets ids to 0).
    /// </summary>
    [SerializeMember]
    private uint _lastFacilityId;

    /// <summary>
    /// Holds real facilities and corridors alike, told apart by IsCorridor; corridors are stripped
    /// from it again after loading.
    /// </summary>
    [SerializeMember]
    private List<GeoPhoenixFacility> _facilities = new List<GeoPhoenixFacility>();

    /// <summary>
    /// Tiles holding rocks; they are removed from every buildable, free and rock-placeable set.
    /// </summary>
    [SerializeMember]
    private List<Vector2Int> _rockTiles = new List<Vector2Int>();
    /// <summary>
    /// Derived caches, not serialized. Each is null until first use or until UpdateLayoutCache
    /// runs; after that the same list object is cleared and refilled, so a collection handed out
    /// earlier keeps showing the current layout.
    /// </summary>
    private List<Vector2Int> _buildableTiles;
    private List<Vector2Int> _buildableTilesLowerLevel;
    /// <summary>
    /// Entrance-edge tiles. The edge is readonly, so this list is built once and never cleared.
    /// </summary>
    private List<Vector2Int> _mountainTiles;
    private List<Vector2Int> _freeTiles;
    private List<Vector2Int> _rockPlacableTiles;

    public Vector2Int Dimensions
    {
      get => this._def.Dimensions;
    }

    public PhoenixBaseLayoutEdge BaseEntranceSide => this._baseEntranceSide;

    public IEnumerable<GeoPhoenixFacility> Facilities
    {
      get => (IEnumerable<GeoPhoenixFacility>) this._facilities;
    }

    public IEnumerable<Vector2Int> RockTiles
    {
      get => (IEnumerable<Vector2Int>) this._rockTiles;
    }

    public PhoenixFacilityDef EntranceFacilityDef
    {
      get => this._def.EntranceFacilityDef;
    }

    public event GeoPhoenixBaseLayout.BaseFacilityEventHandler OnFacilityAdded;

    public event GeoPhoenixBaseLayout.BaseFacilityEventHandler OnFacilityRemoved;

    public event GeoPhoenixBaseLayout.BaseFacilityEventHandler OnCorridorUpdated;

    public GeoPhoenixBaseLayout(GeoPhoenixBaseLayoutDef def, PhoenixBaseLayoutEdge entrance)
    {
      this._def = def;
      this._baseEntranceSide = entrance;
      // Fills every cache at once, so an empty layout already offers its entrance-edge tiles as
      // buildable.
      this.UpdateLayoutCache();
    }

    /// <summary>
    /// Leaves the caches null; the lazy getters below build them when first asked.
    /// </summary>
    private GeoPhoenixBaseLayout()
    {
    }

    /// <summary>
    /// Builds the free-tile cache on the first call and otherwise returns the cached list itself,
    /// not a copy, so a caller that changes it changes the cache until the next UpdateLayoutCache.
    /// </summary>
    public ICollection<Vector2Int> GetFreeTiles()
    {
      if (this._freeTiles == null)
      {
        this._freeTiles = new List<Vector2Int>();
        this.GenerateFreeTiles(this._freeTiles);
      }
      return (ICollection<Vector2Int>) this._freeTiles;
    }

    /// <summary>
    /// Same lazy pattern for the upper-level buildable tiles.
    /// </summary>
    public ICollection<Vector2Int> GetBuildableTiles()
    {
      if (this._buildableTiles == null)
      {
        this._buildableTiles = new List<Vector2Int>();
        this.GenerateBuildableTiles(this._buildableTiles);
      }
      return (ICollection<Vector2Int>) this._buildableTiles;
    }

    /// <summary>
    /// Same lazy pattern; the lower-level set is derived from the upper buildable set.
    /// </summary>
    public ICollection<Vector2Int> GetBuildableTilesLowerLevel()
    {
      if (this._buildableTilesLowerLevel == null)
      {
        this._buildableTilesLowerLevel = new List<Vector2Int>();
        this.GenerateBuildableTilesLower(this._buildableTilesLowerLevel);
      }
      return (ICollection<Vector2Int>) this._buildableTilesLowerLevel;
    }

    /// <summary>
    /// Returns the line of tiles along the entrance edge, for index 0 up to Dimensions.y - 1: Left
    /// gives x = 0, Right gives x = Dimensions.x - 1, Top gives y = 0 and Bottom gives y =
    /// Dimensions.y - 1. With Dimensions (5, 5) and a Left edge this is (0,0) to (0,4).
    /// </summary>
    public ICollection<Vector2Int> GetEntranceSideTiles()
    {
      if (this._mountainTiles == null)
      {
        this._mountainTiles = new List<Vector2Int>();
        switch (this.BaseEntranceSide)
        {
          case PhoenixBaseLayoutEdge.Left:
            for (int index = 0; index < this.Dimensions.y; ++index)
              this._mountainTiles.Add(new Vector2Int(0, index));
            break;
          case PhoenixBaseLayoutEdge.Top:
            for (int index = 0; index < this.Dimensions.y; ++index)
              this._mountainTiles.Add(new Vector2Int(index, 0));
            break;
          case PhoenixBaseLayoutEdge.Bottom:
            for (int index = 0; index < this.Dimensions.y; ++index)
              this._mountainTiles.Add(new Vector2Int(index, this.Dimensions.y - 1));
            break;
          case PhoenixBaseLayoutEdge.Right:
            for (int index = 0; index < this.Dimensions.y; ++index)
              this._mountainTiles.Add(new Vector2Int(this.Dimensions.x - 1, index));
            break;
        }
      }
      return (ICollection<Vector2Int>) this._mountainTiles;
    }

    /// <summary>
    /// Same lazy pattern; rock-placeable tiles are copied from the free tiles.
    /// </summary>
    public ICollection<Vector2Int> GetRockPlacableTiles()
    {
      if (this._rockPlacableTiles == null)
      {
        this._rockPlacableTiles = new List<Vector2Int>();
        this.GenerateRockPlacableTiles(this._rockPlacableTiles);
      }
      return (ICollection<Vector2Int>) this._rockPlacableTiles;
    }

    /// <summary>
    /// Deferred LINQ over the live facility list. Corridors are skipped, and non-working facilities
    /// are skipped too unless onlyWorking is false; facilities without a TComponent drop out as
    /// nulls. Changing the layout while the result is being enumerated makes List throw
    /// InvalidOperationException.
    /// </summary>
    public IEnumerable<TComponent> QueryFacilitiesWithComponent<TComponent>(bool onlyWorking = true) where TComponent : GeoFacilityComponent
    {
      IEnumerable<GeoPhoenixFacility> candidates = this.Facilities.Where<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (f => !f.IsCorridor));
      if (onlyWorking)
        candidates = candidates.Where<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (f => f.IsWorking));
      return candidates.Select<GeoPhoenixFacility, TComponent>((Func<GeoPhoenixFacility, TComponent>) (f => f.GetComponent<TComponent>())).Where<TComponent>((Func<TComponent, bool>) (c => (object) c != null));
    }

    /// <summary>
    /// Matches GridPosition exactly, so a multi-tile facility is found only from its anchor tile;
    /// the first non-corridor in list order wins.
    /// </summary>
    public GeoPhoenixFacility GetFacilityAtPosition(Vector2Int position)
    {
      return this.Facilities.FirstOrDefault<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (p => p.GridPosition == position && !p.IsCorridor));
    }

    public GeoPhoenixFacility GetCorridorAtPosition(Vector2Int position)
    {
      return this.Facilities.FirstOrDefault<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (p => p.GridPosition == position && p.IsCorridor));
    }

    /// <summary>
    /// Appends valid anchor positions to outTiles without clearing it first. Lower-only defs
    /// (IsLowerLevel but not IsBothLevel) use the lower-level cache, and all others use the upper
    /// one. A size-1 def fits on any buildable tile. For larger defs, each anchor is offset by
    /// every FacilityTiles entry. It passes when all footprint tiles are free or buildable and at
    /// least one of them is buildable. For example, offsets (0,0),(1,0),(0,1),(1,1) at anchor (2,3)
    /// test (2,3),(3,3),(2,4),(3,4).
    /// </summary>
    public void GetBuildableTilesForFacility(PhoenixFacilityDef facilityDef, List<Vector2Int> outTiles)
    {
      ICollection<Vector2Int> buildableTiles = (facilityDef.IsLowerLevel && !facilityDef.IsBothLevel ? this.GetBuildableTilesLowerLevel() : this.GetBuildableTiles());
      if (facilityDef.Size == 1)
      {
        outTiles.AddRange((IEnumerable<Vector2Int>) buildableTiles);
      }
      else
      {
        ICollection<Vector2Int> freeTiles = this.GetFreeTiles();
        // The cached free-tile list itself is passed to Global.AddNotContained, not a copy, so
        // whatever it adds stays in that cache until the next rebuild.
        Global.AddNotContained<Vector2Int>(freeTiles, (IEnumerable<Vector2Int>) buildableTiles);
        foreach (Vector2Int anchorTile in (IEnumerable<Vector2Int>) freeTiles)
        {
          bool anchorFits = false;
          foreach (Vector2Int facilityTile in (IEnumerable<Vector2Int>) facilityDef.FacilityTiles)
          {
            Vector2Int footprintTile = facilityTile + anchorTile;
            if (buildableTiles.Contains(footprintTile))
            {
              anchorFits = true;
            }
            else
            {
              if (!freeTiles.Contains(footprintTile))
              {
                // An early break leaves anchorFits false, even if an earlier tile was buildable.
                anchorFits = false;
                break;
              }
            }
          }
          if (anchorFits)
            outTiles.Add(anchorTile);
        }
      }
    }

    /// <summary>
    /// Unregisters the facility, clears its id and rebuilds the caches before refitting corridors,
    /// so the corridor choice no longer counts its tiles. OnFacilityRemoved fires last, after any
    /// corridor replacements.
    /// </summary>
    public void RemoveFacility(GeoPhoenixFacility facility, bool updateNearbyCorridors = true)
    {
      this._facilities.Remove(facility);
      facility.OnFacilityStateUpdated -= new GeoPhoenixFacility.FacilityStateEventHandler(this.Facility_OnFacilityStateUpdated);
      facility.FacilityId = 0U;
      this.UpdateLayoutCache();
      if (updateNearbyCorridors)
        this.UpdateNearbyCorridors(facility);
      GeoPhoenixBaseLayout.BaseFacilityEventHandler facilityRemoved = this.OnFacilityRemoved;
      if (facilityRemoved == null)
        return;
      facilityRemoved(facility);
    }

    /// <summary>
    /// Size-1 defs are checked directly against the matching buildable cache. Larger defs build the
    /// whole anchor list through GetBuildableTilesForFacility and then look for position in it.
    /// </summary>
    public bool CanPlaceFacility(PhoenixFacilityDef facilityDef, Vector2Int position, PhoenixBaseLayoutRotation rotation = PhoenixBaseLayoutRotation.Rot0)
    {
      bool canPlace = true;
      if (facilityDef.Size == 1)
      {
        ICollection<Vector2Int> buildableTiles = facilityDef.IsLowerLevel && !facilityDef.IsBothLevel ? this.GetBuildableTilesLowerLevel() : this.GetBuildableTiles();
        canPlace = buildableTiles.Contains(position);
      }
      else
      {
        List<Vector2Int> outTiles = new List<Vector2Int>();
        this.GetBuildableTilesForFacility(facilityDef, outTiles);
        canPlace = outTiles.Contains(position);
      }
      return canPlace;
    }

    /// <summary>
    /// True when the def is one of the layout def's corridor variants.
    /// </summary>
    public bool IsCorridorDef(PhoenixFacilityDef facilityDef)
    {
      return ((IEnumerable<PhoenixFacilityDef>) this._def.Corridors).Contains<PhoenixFacilityDef>(facilityDef);
    }

    /// <summary>
    /// Validates before creating anything and throws on an invalid position, so a failed call
    /// leaves the layout unchanged. A def flagged ReorientToNearestEntrance discards the rotation
    /// argument and takes one derived from its neighbours. Any corridor def is swapped for the
    /// variant that fits the surrounding tiles.
    /// </summary>
    public GeoPhoenixFacility PlaceFacility(
      PhoenixFacilityDef facilityDef,
      Vector2Int position,
      bool dontPlaceCorridors,
      PhoenixBaseLayoutRotation rotation = PhoenixBaseLayoutRotation.Rot0)
    {
      if (facilityDef.ReorientToNearestEntrance)
        this.GetProperRotation(facilityDef, position, out rotation);
      if (!this.CanPlaceFacility(facilityDef, position, rotation))
        throw new Exception(string.Format("Trying to place facility {0} at invalid position {1}", (object) facilityDef, (object) position));
      bool isCorridor = ((IEnumerable<PhoenixFacilityDef>) this._def.Corridors).Contains<PhoenixFacilityDef>(facilityDef);
      if (isCorridor)
        facilityDef = this.GetProperCorridorDef(position, out rotation);
      GeoPhoenixFacility geoPhoenixFacility = new GeoPhoenixFacility(facilityDef, position, rotation);
      this.AddFacility(geoPhoenixFacility, isCorridor);
      // Corridors under a lower-level facility are added one at a time, each fitted only to what
      // exists so far. So after the corridors at the facility's entrances are refitted, the new
      // corridors are refitted again against the complete set. PlaceBaseEntrance skips all of this
      // by passing true.
      if (!dontPlaceCorridors)
      {
        List<GeoPhoenixFacility> lowerLevelCorridors = this.CreateLowerLevelCorridors(geoPhoenixFacility);
        this.UpdateNearbyCorridors(geoPhoenixFacility);
        this.UpdateCorridors((IEnumerable<GeoPhoenixFacility>) lowerLevelCorridors);
      }
      return geoPhoenixFacility;
    }

    /// <summary>
    /// Rock-placeable tiles already exclude rocks and occupied tiles, so a tile cannot take a
    /// second rock. The rebuild then removes the new rock from the buildable and free sets.
    /// </summary>
    public void PlaceRock(Vector2Int position)
    {
      if (!this.GetRockPlacableTiles().Contains(position))
        throw new Exception(string.Format("Trying to place rock at invalid position {0}", (object) position));
      this._rockTiles.Add(position);
      this.UpdateLayoutCache();
    }

    /// <summary>
    /// Allows one entrance per base, found by comparing defs as Unity objects. The rotation faces
    /// the entrance edge: Bottom gives Rot0, Top Rot180, Left Rot90 and Right Rot270. An entrance
    /// def with ReorientToNearestEntrance still gets this rotation replaced inside PlaceFacility.
    /// </summary>
    public GeoPhoenixFacility PlaceBaseEntrance(Vector2Int position)
    {
      if (this._facilities.Any<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (f => (UnityEngine.Object) f.Def == (UnityEngine.Object) this._def.EntranceFacilityDef)))
        throw new Exception("Cannot place entrance twice in a base!");
      PhoenixBaseLayoutRotation rotation = PhoenixBaseLayoutRotation.Rot0;
      switch (this._baseEntranceSide)
      {
        case PhoenixBaseLayoutEdge.Bottom:
          rotation = PhoenixBaseLayoutRotation.Rot0;
          break;
        case PhoenixBaseLayoutEdge.Top:
          rotation = PhoenixBaseLayoutRotation.Rot180;
          break;
        case PhoenixBaseLayoutEdge.Left:
          rotation = PhoenixBaseLayoutRotation.Rot90;
          break;
        case PhoenixBaseLayoutEdge.Right:
          rotation = PhoenixBaseLayoutRotation.Rot270;
          break;
      }
      return this.PlaceFacility(this._def.EntranceFacilityDef, position, true, rotation);
    }

    /// <summary>
    /// For a corridor def the rotation comes from GetProperCorridorDef. Otherwise, neighbourTiles
    /// gathers every tile of every facility that has a tile orthogonally adjacent to position. The
    /// first occupied neighbour in the order +Y, -Y, +X, -X gives Rot0, Rot180, Rot90 or Rot270,
    /// and with none the result is Rot0. For example, if only (x, y-1) is occupied the result is
    /// Rot180.
    /// </summary>
    private void GetProperRotation(
      PhoenixFacilityDef facilityDef,
      Vector2Int position,
      out PhoenixBaseLayoutRotation rotation)
    {
      if (((IEnumerable<PhoenixFacilityDef>) this._def.Corridors).Contains<PhoenixFacilityDef>(facilityDef))
      {
        this.GetProperCorridorDef(position, out rotation);
      }
      else
      {
        this.GetSurroundingGridTiles(position);
        // A side whose coordinate would go below 0 keeps (-1, -1), so it is never found among the
        // neighbour tiles.
        Vector2Int tilePlusY = new Vector2Int(-1, -1);
        Vector2Int tileMinusY = new Vector2Int(-1, -1);
        Vector2Int tileMinusX = new Vector2Int(-1, -1);
        Vector2Int tilePlusX = new Vector2Int(-1, -1);
        if (position.x > 0)
          tileMinusX = new Vector2Int(position.x - 1, position.y);
        if (position.x < this._def.Dimensions.x)
          tilePlusX = new Vector2Int(position.x + 1, position.y);
        if (position.y > 0)
          tileMinusY = new Vector2Int(position.x, position.y - 1);
        if (position.y < this._def.Dimensions.y)
          tilePlusY = new Vector2Int(position.x, position.y + 1);
        IEnumerable<Vector2Int> neighbourTiles = this._facilities.Where<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (p => ((IEnumerable<Vector2Int>) p.FacilityTiles).Where<Vector2Int>((Func<Vector2Int, bool>) (q => Math.Abs(q.x - position.x) + Math.Abs(q.y - position.y) == 1)).Any<Vector2Int>())).SelectMany<GeoPhoenixFacility, Vector2Int>((Func<GeoPhoenixFacility, IEnumerable<Vector2Int>>) (p => p.FacilityTiles));
        if (neighbourTiles.Contains<Vector2Int>(tilePlusY))
          rotation = PhoenixBaseLayoutRotation.Rot0;
        else if (neighbourTiles.Contains<Vector2Int>(tileMinusY))
          rotation = PhoenixBaseLayoutRotation.Rot180;
        else if (neighbourTiles.Contains<Vector2Int>(tilePlusX))
          rotation = PhoenixBaseLayoutRotation.Rot90;
        else if (neighbourTiles.Contains<Vector2Int>(tileMinusX))
        {
          rotation = PhoenixBaseLayoutRotation.Rot270;
        }
        else
        {
          rotation = PhoenixBaseLayoutRotation.Rot0;
        }
      }
    }

    /// <summary>
    /// Chooses the corridor variant and rotation for a tile from the occupied tiles at Manhattan
    /// distance 1 among forFacilities; when forFacilities is null, the whole layout is used,
    /// corridors included. Two things filter the candidate defs: the number of distinct neighbours
    /// (0 to 4) and whether an upper-level facility covers the tile. The first candidate whose
    /// entrances can be rotated onto the neighbour offsets wins. For example, at (3,3) with (3,4)
    /// and (4,3) occupied, the offsets are (0,1) and (1,0), so only two-entrance variants are
    /// tried.
    /// </summary>
    public PhoenixFacilityDef GetProperCorridorDef(
      Vector2Int position,
      out PhoenixBaseLayoutRotation corridorRotation,
      IEnumerable<GeoPhoenixFacility> forFacilities = null)
    {
      if (forFacilities == null)
        forFacilities = (IEnumerable<GeoPhoenixFacility>) this._facilities;
      List<Vector2Int> neighbourTiles = new List<Vector2Int>();
      bool hasUpperLevelFacility = false;
      foreach (GeoPhoenixFacility facility in forFacilities)
      {
        IEnumerable<Vector2Int> adjacentTiles = facility.FacilityTiles.Where<Vector2Int>((Func<Vector2Int, bool>) (q => Math.Abs(q.x - position.x) + Math.Abs(q.y - position.y) == 1));
        neighbourTiles.AddRange(adjacentTiles);
        if (facility.FacilityTiles.Contains(position) && facility.IsUpperLevel)
          hasUpperLevelFacility = true;
      }
      // Distinct stops a tile held by two facilities, such as an upper facility over a corridor,
      // from being counted twice and inflating the neighbour count.
      neighbourTiles = neighbourTiles.Distinct<Vector2Int>().ToList<Vector2Int>();
      int surroundsCount = neighbourTiles.Count;
      corridorRotation = PhoenixBaseLayoutRotation.Rot0;
      List<Vector2Int> surroundingEntrances = neighbourTiles.Select<Vector2Int, Vector2Int>((Func<Vector2Int, Vector2Int>) (p => p - position)).ToList<Vector2Int>();
      foreach (PhoenixFacilityDef facilityDef in this._def.Corridors.Where<PhoenixFacilityDef>((Func<PhoenixFacilityDef, bool>) (def => def.Entrances.Count == surroundsCount && def.HasUpperLevelSlot == hasUpperLevelFacility)).ToList<PhoenixFacilityDef>())
      {
        if (GeoPhoenixBaseLayout.GetRotationToMatchEntranceLayout(facilityDef, (ICollection<Vector2Int>) surroundingEntrances, out corridorRotation))
          return facilityDef;
      }
      // With no exact match, DefaultCorridorDef is returned anyway, using its best partial
      // rotation and ignoring the false result.
      GeoPhoenixBaseLayout.GetRotationToMatchEntranceLayout(this._def.DefaultCorridorDef, (ICollection<Vector2Int>) surroundingEntrances, out corridorRotation);
      return this._def.DefaultCorridorDef;
    }

    /// <summary>
    /// Only logs through Debug.LogError and never throws. A facility is reported when another
    /// facility at the same GridPosition has the same IsLowerLevel or the same IsUpperLevel value.
    /// A facility that is not lower-level is reported when no lower-level facility shares its
    /// GridPosition.
    /// </summary>
    public void ValidateLayout(IEnumerable<GeoPhoenixFacility> facilities)
    {
      foreach (GeoPhoenixFacility facility in facilities)
      {
        if (facilities.Where<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (p => p != facility && p.GridPosition == facility.GridPosition && (p.IsLowerLevel == facility.IsLowerLevel || p.IsUpperLevel == facility.IsUpperLevel))).Any<GeoPhoenixFacility>())
          Debug.LogError((object) string.Format("Facility {0} at pos {1} has another facility on the same position!", (object) facility.Def, (object) facility.GridPosition));
        if (!facility.IsLowerLevel && !facilities.Where<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (p => p != facility && p.GridPosition == facility.GridPosition && p.IsLowerLevel)).Any<GeoPhoenixFacility>())
          Debug.LogError((object) string.Format("Facility {0} at pos {1} does not have any facility below him!", (object) facility.Def, (object) facility.GridPosition));
      }
    }

    /// <summary>
    /// Builds extra corridors for the tactical layout; they are never added to _facilities. The
    /// first pass creates one corridor per tile of every non-corridor facility that is not
    /// lower-level, each def chosen against the corridors made so far. The second pass checks each
    /// corridor against the full set and replaces those whose def or rotation no longer fits.
    /// </summary>
    private List<GeoPhoenixFacility> GenerateTacticalFacilities(
      IEnumerable<GeoPhoenixFacility> facilities)
    {
      List<GeoPhoenixFacility> tacticalCorridors = new List<GeoPhoenixFacility>();
      foreach (GeoPhoenixFacility facility in facilities)
      {
        if (!facility.IsLowerLevel && !facility.IsCorridor)
        {
          foreach (Vector2Int facilityTile in (IEnumerable<Vector2Int>) facility.FacilityTiles)
          {
            PhoenixBaseLayoutRotation corridorRotation = PhoenixBaseLayoutRotation.Rot0;
            GeoPhoenixFacility newCorridor = new GeoPhoenixFacility(this.GetProperCorridorDef(facility.GridPosition, out corridorRotation, (IEnumerable<GeoPhoenixFacility>) tacticalCorridors), facilityTile, corridorRotation);
            tacticalCorridors.Add(newCorridor);
          }
        }
      }
      // Iterates over a ToList copy because mismatched corridors are removed and their
      // replacements appended during the loop; corridors later in the loop are then fitted against
      // those replacements.
      foreach (GeoPhoenixFacility corridor in tacticalCorridors.ToList<GeoPhoenixFacility>())
      {
        PhoenixBaseLayoutRotation corridorRotation = PhoenixBaseLayoutRotation.Rot0;
        PhoenixFacilityDef properCorridorDef = this.GetProperCorridorDef(corridor.GridPosition, out corridorRotation, (IEnumerable<GeoPhoenixFacility>) tacticalCorridors);
        if ((UnityEngine.Object) properCorridorDef != (UnityEngine.Object) corridor.Def || corridor.Rotation != corridorRotation)
        {
          tacticalCorridors.Remove(corridor);
          GeoPhoenixFacility matchingCorridor = new GeoPhoenixFacility(properCorridorDef, corridor.GridPosition, corridorRotation);
          tacticalCorridors.Add(matchingCorridor);
        }
      }
      return tacticalCorridors;
    }

    /// <summary>
    /// Excludes destroyed facilities, appends the generated corridors and logs layout problems. It
    /// then emits one PhoenixBaseFacilityData per facility, with the position shifted by the def's
    /// ParcelGridOffset rotated to match the facility. When generateFakes is false it returns
    /// early, which also skips layoutData.Validate.
    /// </summary>
    public PhoenixBaseLayoutData GenerateTacticalLayoutData(bool generateFakes = true)
    {
      PhoenixBaseLayoutData layoutData = new PhoenixBaseLayoutData()
      {
        BaseEntranceSide = this.BaseEntranceSide
      };
      IEnumerable<GeoPhoenixFacility> tacticalFacilities = this.Facilities.Where<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (p => p.State != GeoPhoenixFacility.FacilityState.Destroyed));
      List<GeoPhoenixFacility> tacticalCorridors = this.GenerateTacticalFacilities(tacticalFacilities);
      // ToList materializes the combined sequence, so the loops below do not rerun the Where
      // filter each time they enumerate it.
      tacticalFacilities = (IEnumerable<GeoPhoenixFacility>) tacticalFacilities.Concat<GeoPhoenixFacility>((IEnumerable<GeoPhoenixFacility>) tacticalCorridors).ToList<GeoPhoenixFacility>();
      this.ValidateLayout(tacticalFacilities);
      foreach (GeoPhoenixFacility geoPhoenixFacility in tacticalFacilities)
      {
        PhoenixBaseFacilityData baseFacilityData = new PhoenixBaseFacilityData()
        {
          GridPosition = (Vector2) geoPhoenixFacility.GridPosition + PhoenixBaseUtils.Rotate(geoPhoenixFacility.Def.ParcelGridOffset, geoPhoenixFacility.Rotation),
          Rotation = geoPhoenixFacility.Rotation,
          ParcelPosId = SceneObjectId.CreateNew(),
          ParcelDef = geoPhoenixFacility.Def.ParcelDef,
          FacilityID = geoPhoenixFacility.FacilityId,
          Integrity = geoPhoenixFacility.HealthPercentage,
          IsCorridorLevel = geoPhoenixFacility.IsLowerLevel
        };
        layoutData.Facilities.Add(baseFacilityData);
      }
      if (!generateFakes)
        return layoutData;
      // Each grid tile off the entrance edge gets an empty upper parcel when no upper-level
      // facility covers it, and an empty lower parcel when no lower-level one does. Each gets a
      // random rotation from Random.Range(0, 4), which yields 0 to 3 because the int maximum is
      // exclusive.
      List<GeoPhoenixFacility> facilitiesOnTile = new List<GeoPhoenixFacility>();
      ICollection<Vector2Int> entranceSideTiles = this.GetEntranceSideTiles();
      for (int gridX = 0; gridX < this._def.Dimensions.x; ++gridX)
      {
        for (int gridY = 0; gridY < this._def.Dimensions.y; ++gridY)
        {
          Vector2Int pos = new Vector2Int(gridX, gridY);
          if (!entranceSideTiles.Contains(pos))
          {
            facilitiesOnTile.Clear();
            facilitiesOnTile.AddRange(tacticalFacilities.Where<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (p => p.State != GeoPhoenixFacility.FacilityState.Destroyed && p.FacilityTiles.Contains(pos))));
            if (!facilitiesOnTile.Any<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (p => p.IsUpperLevel)))
              layoutData.Fakes.Add(new PhoenixBaseFacilityData()
              {
                GridPosition = (Vector2) pos,
                Rotation = (PhoenixBaseLayoutRotation) UnityEngine.Random.Range(0, 4),
                ParcelPosId = SceneObjectId.CreateNew(),
                ParcelDef = this._def.EmptySlotParcelDef,
                IsCorridorLevel = false
              });
            if (!facilitiesOnTile.Any<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (p => p.IsLowerLevel)))
              layoutData.Fakes.Add(new PhoenixBaseFacilityData()
              {
                GridPosition = (Vector2) pos,
                Rotation = (PhoenixBaseLayoutRotation) UnityEngine.Random.Range(0, 4),
                ParcelPosId = SceneObjectId.CreateNew(),
                ParcelDef = this._def.EmptyLowerSlotParcelDef,
                IsCorridorLevel = true
              });
          }
        }
      }
      // Ring r, for r from 1 to TacticalBoderFakesSize, lies r tiles outside the grid. It has full
      // rows at y = -r and y = Dimensions.y + r - 1 from x = -r to Dimensions.x + r - 1, and
      // columns at x = -r and x = Dimensions.x + r - 1 between those rows. For a 5x5 grid, ring 1
      // has two rows of 7 and two columns of 5, 24 slots in all. Only the outermost ring is marked
      // Border.
      List<GeoPhoenixBaseLayout.FakePlacement> fakePlacementList = new List<GeoPhoenixBaseLayout.FakePlacement>();
      for (int tacticalBoderFakesSize = 1; tacticalBoderFakesSize <= this._def.TacticalBoderFakesSize; ++tacticalBoderFakesSize)
      {
        bool border = tacticalBoderFakesSize == this._def.TacticalBoderFakesSize;
        for (int index = -tacticalBoderFakesSize; index < this._def.Dimensions.x + tacticalBoderFakesSize; ++index)
        {
          fakePlacementList.Add(new GeoPhoenixBaseLayout.FakePlacement(new Vector2Int(index, -tacticalBoderFakesSize), PhoenixBaseLayoutRotation.Rot0, border));
          fakePlacementList.Add(new GeoPhoenixBaseLayout.FakePlacement(new Vector2Int(index, this._def.Dimensions.y + tacticalBoderFakesSize - 1), PhoenixBaseLayoutRotation.Rot180, border));
        }
        for (int index = -(tacticalBoderFakesSize - 1); index < this._def.Dimensions.y + tacticalBoderFakesSize - 1; ++index)
        {
          fakePlacementList.Add(new GeoPhoenixBaseLayout.FakePlacement(new Vector2Int(-tacticalBoderFakesSize, index), PhoenixBaseLayoutRotation.Rot270, border));
          fakePlacementList.Add(new GeoPhoenixBaseLayout.FakePlacement(new Vector2Int(this._def.Dimensions.x + tacticalBoderFakesSize - 1, index), PhoenixBaseLayoutRotation.Rot90, border));
        }
      }
      // Drops every ring slot on or beyond the entrance edge's grid line. For a Left edge this
      // removes every x <= 0: the whole left column of each ring and the parts of the rows left of
      // x = 1.
      switch (this.BaseEntranceSide)
      {
        case PhoenixBaseLayoutEdge.Left:
          fakePlacementList.RemoveAll((Predicate<GeoPhoenixBaseLayout.FakePlacement>) (p => p.Position.x <= 0));
          break;
        case PhoenixBaseLayoutEdge.Top:
          fakePlacementList.RemoveAll((Predicate<GeoPhoenixBaseLayout.FakePlacement>) (p => p.Position.y <= 0));
          break;
        case PhoenixBaseLayoutEdge.Bottom:
          fakePlacementList.RemoveAll((Predicate<GeoPhoenixBaseLayout.FakePlacement>) (p => p.Position.y >= this._def.Dimensions.y - 1));
          break;
        case PhoenixBaseLayoutEdge.Right:
          fakePlacementList.RemoveAll((Predicate<GeoPhoenixBaseLayout.FakePlacement>) (p => p.Position.x >= this._def.Dimensions.x - 1));
          break;
      }
      // Border slots get a single lower-level BorderSlotParcelDef; inner ring slots get both an
      // empty lower and an empty upper parcel, like empty grid tiles.
      foreach (GeoPhoenixBaseLayout.FakePlacement fakePlacement in fakePlacementList)
      {
        if (fakePlacement.Border)
        {
          layoutData.Fakes.Add(new PhoenixBaseFacilityData()
          {
            GridPosition = (Vector2) fakePlacement.Position,
            Rotation = fakePlacement.Rotation,
            ParcelPosId = SceneObjectId.CreateNew(),
            ParcelDef = this._def.BorderSlotParcelDef,
            IsCorridorLevel = true
          });
        }
        else
        {
          layoutData.Fakes.Add(new PhoenixBaseFacilityData()
          {
            GridPosition = (Vector2) fakePlacement.Position,
            ParcelPosId = SceneObjectId.CreateNew(),
            Rotation = fakePlacement.Rotation,
            ParcelDef = this._def.EmptyLowerSlotParcelDef,
            IsCorridorLevel = true
          });
          layoutData.Fakes.Add(new PhoenixBaseFacilityData()
          {
            GridPosition = (Vector2) fakePlacement.Position,
            ParcelPosId = SceneObjectId.CreateNew(),
            Rotation = fakePlacement.Rotation,
            ParcelDef = this._def.EmptySlotParcelDef,
            IsCorridorLevel = false
          });
        }
      }
      layoutData.Validate();
      return layoutData;
    }

    private void AddFacility(
      GeoPhoenixFacility facility,
      bool isCorridor = false,
      uint reuseFacilityId = 0)
    {
      // New facilities get ids counting up from 1. A nonzero reuseFacilityId lets a replaced
      // corridor keep its predecessor's id.
      facility.FacilityId = reuseFacilityId > 0U ? reuseFacilityId : ++this._lastFacilityId;
      facility.IsCorridor = isCorridor;
      this._facilities.Add(facility);
      // The caches are rebuilt before OnFacilityAdded fires, so handlers already see the new tile
      // sets.
      this.UpdateLayoutCache();
      facility.OnFacilityStateUpdated += new GeoPhoenixFacility.FacilityStateEventHandler(this.Facility_OnFacilityStateUpdated);
      GeoPhoenixBaseLayout.BaseFacilityEventHandler facilityAdded = this.OnFacilityAdded;
      if (facilityAdded == null)
        return;
      facilityAdded(facility);
    }

    /// <summary>
    /// Buildable tiles ignore destroyed facilities, so the caches are rebuilt when a facility
    /// becomes destroyed and when one goes from Destroyed back to Functioning; other transitions
    /// leave the caches alone.
    /// </summary>
    private void Facility_OnFacilityStateUpdated(
      GeoPhoenixFacility facility,
      GeoPhoenixFacility.FacilityState prevState)
    {
      if (facility.State == GeoPhoenixFacility.FacilityState.Destroyed || prevState == GeoPhoenixFacility.FacilityState.Destroyed && facility.State == GeoPhoenixFacility.FacilityState.Functioning)
        this.UpdateLayoutCache();
    }

    /// <summary>
    /// Refits only the corridors whose GridPosition equals one of the facility's entrance tiles.
    /// </summary>
    private void UpdateNearbyCorridors(GeoPhoenixFacility facility)
    {
      foreach (Vector2Int entranceTile in facility.EntranceTiles)
      {
        Vector2Int tile = entranceTile;
        GeoPhoenixFacility corridor = this._facilities.FirstOrDefault<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (p => p.IsCorridor && p.GridPosition == tile));
        if (corridor != null)
          this.UpdateCorridorFacility(corridor);
      }
    }

    /// <summary>
    /// Skips items that are no longer flagged IsCorridor.
    /// </summary>
    private void UpdateCorridors(IEnumerable<GeoPhoenixFacility> corridors)
    {
      foreach (GeoPhoenixFacility corridor in corridors)
      {
        if (corridor.IsCorridor)
          this.UpdateCorridorFacility(corridor);
      }
    }

    /// <summary>
    /// Acts only for a non-corridor lower-level facility and puts one corridor on each of its
    /// footprint tiles. Each corridor is added at once, so the next one's def already counts it as
    /// a neighbour. The list is returned so the caller can refit them all once the set is complete.
    /// </summary>
    private List<GeoPhoenixFacility> CreateLowerLevelCorridors(GeoPhoenixFacility facility)
    {
      List<GeoPhoenixFacility> lowerLevelCorridors = new List<GeoPhoenixFacility>();
      if (facility.IsLowerLevel && !facility.IsCorridor)
      {
        foreach (Vector2Int facilityTile in (IEnumerable<Vector2Int>) facility.FacilityTiles)
        {
          PhoenixBaseLayoutRotation corridorRotation;
          GeoPhoenixFacility corridor = new GeoPhoenixFacility(this.GetProperCorridorDef(facilityTile, out corridorRotation), facilityTile, corridorRotation);
          lowerLevelCorridors.Add(corridor);
          this.AddFacility(corridor, true);
        }
      }
      return lowerLevelCorridors;
    }

    /// <summary>
    /// Collects the orthogonal neighbours of tile, leaving out any whose coordinate would go below
    /// 0.
    /// </summary>
    private List<Vector2Int> GetSurroundingGridTiles(Vector2Int tile)
    {
      List<Vector2Int> surroundingTiles = new List<Vector2Int>(4);
      if (tile.x > 0)
        surroundingTiles.Add(new Vector2Int(tile.x - 1, tile.y));
      if (tile.x < this._def.Dimensions.x)
        surroundingTiles.Add(new Vector2Int(tile.x + 1, tile.y));
      if (tile.y > 0)
        surroundingTiles.Add(new Vector2Int(tile.x, tile.y - 1));
      if (tile.y < this._def.Dimensions.y)
        surroundingTiles.Add(new Vector2Int(tile.x, tile.y + 1));
      return surroundingTiles;
    }

    /// <summary>
    /// Returns the same object when its def and rotation already fit. Otherwise it swaps in a new
    /// corridor at the same position that keeps the old FacilityId, and unsubscribes the old one.
    /// OnFacilityAdded fires for the new corridor before OnCorridorUpdated, and OnFacilityRemoved
    /// does not fire for the old one. Callers holding the old reference must use the returned one.
    /// </summary>
    private GeoPhoenixFacility UpdateCorridorFacility(GeoPhoenixFacility facility)
    {
      PhoenixBaseLayoutRotation corridorRotation = PhoenixBaseLayoutRotation.Rot0;
      PhoenixFacilityDef properCorridorDef = this.GetProperCorridorDef(facility.GridPosition, out corridorRotation);
      if ((UnityEngine.Object) properCorridorDef == (UnityEngine.Object) facility.Def && facility.Rotation == corridorRotation)
        return facility;
      this._facilities.Remove(facility);
      facility.OnFacilityStateUpdated -= new GeoPhoenixFacility.FacilityStateEventHandler(this.Facility_OnFacilityStateUpdated);
      GeoPhoenixFacility newCorridor = new GeoPhoenixFacility(properCorridorDef, facility.GridPosition, corridorRotation);
      if (facility.State == GeoPhoenixFacility.FacilityState.Destroyed)
        newCorridor.FacilityUnderConstruction(1f - newCorridor.ConstructionPercentage);
      this.AddFacility(newCorridor, true, facility.FacilityId);
      GeoPhoenixBaseLayout.BaseFacilityEventHandler onCorridorUpdated = this.OnCorridorUpdated;
      if (onCorridorUpdated != null)
        onCorridorUpdated(newCorridor);
      return newCorridor;
    }

    /// <summary>
    /// Tries Rot0, Rot90, Rot180 and Rot270 in that order, and returns true at the first rotation
    /// where every rotated def entrance is among surroundingEntrances. Extra surrounding tiles do
    /// not block a match, and a def with no entrances matches at Rot0. Otherwise it returns false
    /// with the rotation whose match count is the maximum. For example, counts [1,2,0,1] pick
    /// Rot90.
    /// </summary>
    private static bool GetRotationToMatchEntranceLayout(
      PhoenixFacilityDef facilityDef,
      ICollection<Vector2Int> surroundingEntrances,
      out PhoenixBaseLayoutRotation result)
    {
      result = PhoenixBaseLayoutRotation.Rot0;
      PhoenixBaseLayoutRotation[] rotations = new PhoenixBaseLayoutRotation[4]
      {
        PhoenixBaseLayoutRotation.Rot0,
        PhoenixBaseLayoutRotation.Rot90,
        PhoenixBaseLayoutRotation.Rot180,
        PhoenixBaseLayoutRotation.Rot270
      };
      int[] matchCounts = new int[rotations.Length];
      int rotationIndex = 0;
      foreach (PhoenixBaseLayoutRotation rotation in rotations)
      {
        bool allMatch = true;
        foreach (Vector2Int entrance in (IEnumerable<Vector2Int>) facilityDef.Entrances)
        {
          Vector2Int rotatedEntrance = PhoenixBaseUtils.Rotate(entrance, rotation);
          if (!surroundingEntrances.Contains(rotatedEntrance))
            allMatch = false;
          else
            ++matchCounts[rotationIndex];
        }
        if (allMatch)
        {
          result = rotation;
          return true;
        }
        ++rotationIndex;
      }
      int maxMatches = ((IEnumerable<int>) matchCounts).Max<int>();
      int bestIndex = Global.FindIndex<int>((IList<int>) ((IEnumerable<int>) matchCounts).ToList<int>(), (Predicate<int>) (p => p == maxMatches));
      result = rotations[bestIndex];
      return false;
    }

    /// <summary>
    /// Rebuild order matters. The lower-level list copies the upper buildable list and the rock
    /// list copies the free list, so each source is refilled before the list that copies it. The
    /// first call only makes sure the entrance-edge cache exists.
    /// </summary>
    private void UpdateLayoutCache()
    {
      this.GetEntranceSideTiles();
      if (this._buildableTiles == null)
        this._buildableTiles = new List<Vector2Int>();
      else
        this._buildableTiles.Clear();
      this.GenerateBuildableTiles(this._buildableTiles);
      if (this._buildableTilesLowerLevel == null)
        this._buildableTilesLowerLevel = new List<Vector2Int>();
      else
        this._buildableTilesLowerLevel.Clear();
      this.GenerateBuildableTilesLower(this._buildableTilesLowerLevel);
      if (this._freeTiles == null)
        this._freeTiles = new List<Vector2Int>();
      else
        this._freeTiles.Clear();
      this.GenerateFreeTiles(this._freeTiles);
      if (this._rockPlacableTiles == null)
        this._rockPlacableTiles = new List<Vector2Int>();
      else
        this._rockPlacableTiles.Clear();
      this.GenerateRockPlacableTiles(this._rockPlacableTiles);
    }

    /// <summary>
    /// Starts from the upper buildable tiles and removes every tile held by a facility that is not
    /// upper-level, corridors included.
    /// </summary>
    private void GenerateBuildableTilesLower(List<Vector2Int> outResult)
    {
      outResult.AddRange((IEnumerable<Vector2Int>) this.GetBuildableTiles());
      foreach (GeoPhoenixFacility facility in this.Facilities)
      {
        if (!facility.IsUpperLevel)
        {
          foreach (Vector2Int facilityTile in (IEnumerable<Vector2Int>) facility.FacilityTiles)
            outResult.Remove(facilityTile);
        }
      }
    }

    /// <summary>
    /// With no facilities yet, only the entrance edge minus its first and last tiles is buildable.
    /// For a Left edge of 5 tiles this leaves (0,1), (0,2) and (0,3). With fewer than two edge
    /// tiles, RemoveAt throws.
    /// </summary>
    private void GenerateBuildableTiles(List<Vector2Int> outResult)
    {
      if (this._facilities.Count == 0)
      {
        outResult.AddRange((IEnumerable<Vector2Int>) this.GetEntranceSideTiles());
        outResult.RemoveAt(0);
        outResult.RemoveAt(this._buildableTiles.Count - 1);
      }
      else
      {
        // With facilities present, the set is the in-grid BuildableTiles of non-destroyed
        // facilities, without duplicates. Tiles of any facility that is not lower-only are then
        // removed, and so is the entrance edge. A tile under a lower-only facility therefore stays
        // buildable for the upper level.
        foreach (GeoPhoenixFacility facility in this.Facilities.Where<GeoPhoenixFacility>((Func<GeoPhoenixFacility, bool>) (f => f.State != GeoPhoenixFacility.FacilityState.Destroyed)))
        {
          foreach (Vector2Int buildableTile in (IEnumerable<Vector2Int>) facility.BuildableTiles)
          {
            if (buildableTile.x >= 0 && buildableTile.x < this.Dimensions.x && (buildableTile.y >= 0 && buildableTile.y < this.Dimensions.y && !outResult.Contains(buildableTile)))
              outResult.Add(buildableTile);
          }
        }
        foreach (GeoPhoenixFacility facility in this.Facilities)
        {
          if (!facility.IsLowerLevel || facility.Def.IsBothLevel)
          {
            foreach (Vector2Int facilityTile in (IEnumerable<Vector2Int>) facility.FacilityTiles)
              outResult.Remove(facilityTile);
          }
        }
        foreach (Vector2Int vector2Int in (IEnumerable<Vector2Int>) this.GetEntranceSideTiles())
          outResult.Remove(vector2Int);
      }
      // Rock tiles are removed in both branches.
      foreach (Vector2Int rockTile in this.RockTiles)
        outResult.Remove(rockTile);
    }

    /// <summary>
    /// Starts with every in-grid tile off the entrance edge. For each facility of any kind or
    /// state, it removes the Size by Size local offsets mapped through GetActualGridPosition with
    /// that facility's rotation, then removes the rock tiles.
    /// </summary>
    private void GenerateFreeTiles(List<Vector2Int> outResult)
    {
      for (int x = 0; x < this.Dimensions.x; ++x)
      {
        for (int y = 0; y < this.Dimensions.y; ++y)
        {
          Vector2Int tile = new Vector2Int(x, y);
          if (!this.GetEntranceSideTiles().Contains(tile))
            outResult.Add(tile);
        }
      }
      foreach (GeoPhoenixFacility facility in this.Facilities)
      {
        for (int x = 0; x < facility.Def.Size; ++x)
        {
          for (int y = 0; y < facility.Def.Size; ++y)
          {
            Vector2Int tile = PhoenixBaseUtils.GetActualGridPosition(facility.GridPosition, new Vector2Int(x, y), facility.Rotation);
            outResult.Remove(tile);
          }
        }
      }
      foreach (Vector2Int rockTile in this.RockTiles)
        outResult.Remove(rockTile);
    }

    /// <summary>
    /// Takes the free tiles and removes the line one step in from the entrance edge: x = 1 for
    /// Left, y = 1 for Top, y = Dimensions.y - 2 for Bottom, x = Dimensions.x - 2 for Right. So no
    /// rock can stand directly beside the edge line.
    /// </summary>
    private void GenerateRockPlacableTiles(List<Vector2Int> outResult)
    {
      outResult.AddRange((IEnumerable<Vector2Int>) this.GetFreeTiles());
      switch (this.BaseEntranceSide)
      {
        case PhoenixBaseLayoutEdge.Left:
          for (int index = 0; index < this.Dimensions.y; ++index)
          {
            outResult.Remove(new Vector2Int(1, index));
          }
          break;
        case PhoenixBaseLayoutEdge.Top:
          for (int index = 0; index < this.Dimensions.y; ++index)
          {
            outResult.Remove(new Vector2Int(index, 1));
          }
          break;
        case PhoenixBaseLayoutEdge.Bottom:
          for (int index = 0; index < this.Dimensions.y; ++index)
          {
            outResult.Remove(new Vector2Int(index, this.Dimensions.y - 2));
          }
          break;
        case PhoenixBaseLayoutEdge.Right:
          for (int index = 0; index < this.Dimensions.y; ++index)
          {
            outResult.Remove(new Vector2Int(this.Dimensions.x - 2, index));
          }
          break;
      }
    }

    /// <summary>
    /// Detaches this layout's handler from every facility; until this runs, state changes on those
    /// facilities still call into the layout.
    /// </summary>
    public void Uninitialize()
    {
      foreach (GeoPhoenixFacility facility in this.Facilities)
        facility.OnFacilityStateUpdated -= new GeoPhoenixFacility.FacilityStateEventHandler(this.Facility_OnFacilityStateUpdated);
    }

    /// <summary>
    /// After loading, corridors are stripped from the facility list and the remaining facilities
    /// are subscribed again. The index steps back after each RemoveAt so the next item is not
    /// skipped. The tile caches are not serialized; the lazy getters build them whenever they are
    /// null.
    /// </summary>
    [SerializeCallback(Kind = SerializationCallback.PostRead)]
    private void InitAfterDeserialiaztion(SerializedObjectData serObj)
    {
      for (int index = 0; index < this._facilities.Count; ++index)
      {
        if (this._facilities[index].IsCorridor)
        {
          this._facilities.RemoveAt(index);
          --index;
        }
      }
      foreach (GeoPhoenixFacility facility in this.Facilities)
        facility.OnFacilityStateUpdated += new GeoPhoenixFacility.FacilityStateEventHandler(this.Facility_OnFacilityStateUpdated);
    }

    /// <summary>
    /// Signature shared by OnFacilityAdded, OnFacilityRemoved and OnCorridorUpdated.
    /// </summary>
    public delegate void BaseFacilityEventHandler(GeoPhoenixFacility facility);

    /// <summary>
    /// One ring slot around the grid, recorded before the entrance-side filter runs. Border marks
    /// the outermost ring, which gets one border parcel instead of two empty ones.
    /// </summary>
    private struct FakePlacement
    {
      public Vector2Int Position;
      public PhoenixBaseLayoutRotation Rotation;
      public bool Border;

      public FakePlacement(
        Vector2Int position,
        PhoenixBaseLayoutRotation rotation,
        bool border)
      {
        this.Position = position;
        this.Rotation = rotation;
        this.Border = border;
      }
    }
  }
}
