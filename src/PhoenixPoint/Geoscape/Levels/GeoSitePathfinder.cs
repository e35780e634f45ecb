/*
 * Plans a vehicle's multi-hop route across globe sites using the inherited A* search. Each
 * expansion lists the sites within range that have a state other than None and are visible to the
 * vehicle's owner. The first expansion uses the vehicle's remaining range and later ones use its
 * maximum range. A goal that is not a site is added as an extra neighbour once it is within range.
 * Both the step cost and the heuristic are GeoMap.Distance. FindPath returns a list that the
 * pathfinder owns and refills on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Levels.Nav.Tiled;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;

namespace PhoenixPoint.Geoscape.Levels
{
  public class GeoSitePathfinder : Pathfinder<SitePathNode>
  {
    /// <summary>
    /// Supplies the range limits and the owner used for the visibility filter.
    /// </summary>
    private readonly GeoVehicle _vehicle;
    /// <summary>
    /// Reused by every GetNeighbours call. The base search must read it before asking for the next
    /// node's neighbours.
    /// </summary>
    private readonly List<SitePathNode> _neighborsCache = new List<SitePathNode>();
    private readonly List<Pathfinder<SitePathNode>.PathElement> _pathCache =
      new List<Pathfinder<SitePathNode>.PathElement>();
    private readonly List<SitePathNode> _pathNodesCache = new List<SitePathNode>();
    /// <summary>
    /// Set by FindPath and read by GetNeighbours, which lets a bare globe position be reached.
    /// </summary>
    private SitePathNode _currentTarget;
    /// <summary>
    /// True only until the first GetNeighbours call of each FindPath, which expands the start node.
    /// </summary>
    private bool _firstExpand;
    private List<SitePathNode> _goals = new List<SitePathNode>();

    public GeoSitePathfinder(GeoVehicle vehicle)
    {
      this._vehicle = vehicle;
      this.SetCallbacks(new Pathfinder<SitePathNode>.NeighboursCallback(this.GetNeighbours),
        new Pathfinder<SitePathNode>.DistanceCallback(this.GlobeDistance),
        new Pathfinder<SitePathNode>.DistanceCallback(this.GlobeDistance));
    }

    private IEnumerable<SitePathNode> GetNeighbours(SitePathNode node)
    {
      this._neighborsCache.Clear();
      // For example, if the vehicle has 500 range left out of a 2000 maximum, the first hop must
      // land within 500 and every later hop within 2000.
      EarthUnits range = this._firstExpand
        ? this._vehicle.RangeRemaining
        : this._vehicle.Stats.MaximumRange;
      this._firstExpand = false;
      this._neighborsCache.AddRange(GeoMap
        .GetSitesInRange(node.Pos.WorldPosition, range, true)
        .Where<GeoSite>((System.Func<GeoSite, bool>) (site =>
        {
          // Sites with state None are never path nodes.
          if (site.State == GeoSiteState.None)
            return false;
          return site.GetVisible(this._vehicle.Owner);
        }))
        .Select<GeoSite, SitePathNode>((System.Func<GeoSite, SitePathNode>) (site => new SitePathNode()
        {
          Pos = site.GlobePosition,
          Site = site
        })));
      // Only a goal without a site is injected, because a site goal already shows up among the
      // sites in range. The distance must be strictly less than the range.
      if ((UnityEngine.Object) this._currentTarget.Site == (UnityEngine.Object) null &&
          GeoMap.Distance(node.Pos.WorldPosition,
            this._currentTarget.Pos.WorldPosition) < range)
      {
        // Positions are compared so that the goal is not listed twice when a site sits at the
        // target.
        bool targetAlreadyNeighbour = false;
        foreach (SitePathNode neighbor in this._neighborsCache)
        {
          if (neighbor.Pos == this._currentTarget.Pos)
          {
            targetAlreadyNeighbour = true;
            break;
          }
        }
        if (!targetAlreadyNeighbour)
        {
          List<SitePathNode> neighborsCache = this._neighborsCache;
          SitePathNode sitePathNode = new SitePathNode();
          // The injected node has no Site, like the goal node.
          sitePathNode.Pos = this._currentTarget.Pos;
          neighborsCache.Add(sitePathNode);
        }
      }
      return (IEnumerable<SitePathNode>) this._neighborsCache;
    }

    /// <summary>
    /// Serves both as the edge cost and as the A* heuristic.
    /// </summary>
    private float GlobeDistance(SitePathNode node1, SitePathNode node2) =>
      GeoMap.Distance(node1.Pos.WorldPosition, node2.Pos.WorldPosition).Value;

    /// <summary>
    /// Returns the squared straight-line distance between world positions, not the distance along
    /// the globe.
    /// </summary>
    private float EuclideanDistance(SitePathNode node1, SitePathNode node2) =>
      (node1.Pos.WorldPosition - node2.Pos.WorldPosition).sqrMagnitude;

    /// <summary>
    /// Either end may lack a site; GetSiteAtPosition attaches one when a site lies at that
    /// position.
    /// </summary>
    public IList<SitePathNode> FindPath(GlobePos origin, GlobePos target)
    {
      SitePathNode startNode = new SitePathNode()
      {
        Pos = origin,
        Site = GeoMap.GetSiteAtPosition(origin, true)
      };
      SitePathNode goalNode = new SitePathNode()
      {
        Pos = target,
        Site = GeoMap.GetSiteAtPosition(target, true)
      };
      // All four fields are reset before every search, because GetNeighbours reads them while the
      // search runs.
      this._goals.Clear();
      this._goals.Add(goalNode);
      this._currentTarget = goalNode;
      this._firstExpand = true;
      // The flood condition accepts every node, so only range and visibility limit the search.
      SitePathNode foundNode = this.FindPath_AStar(startNode, goalNode, this._goals,
        (Pathfinder<SitePathNode>.FloodConditionCallback) ((node, pos, toOrigin) => true));
      // A default node means no path was found, and _pathCache then stays empty.
      this._pathCache.Clear();
      if (!foundNode.Equals(new SitePathNode()))
        this.BacktracePath(startNode, foundNode, this._pathCache, false);
      this._pathNodesCache.Clear();
      // Copies only Pos and Site out of each path element. The result is empty when no path was
      // found.
      this._pathNodesCache.AddRange(this._pathCache.Select<Pathfinder<SitePathNode>.PathElement, SitePathNode>(
        (Pathfinder<SitePathNode>.PathElement pe) => new SitePathNode()
        {
          Pos = pe.Node.Pos,
          Site = pe.Node.Site
        }));
      return (IList<SitePathNode>) this._pathNodesCache;
    }
  }
}
