/*
 * Abstract base for tiled navigation graphs. Subclasses supply node storage, lookup, add and
 * remove, and raycasting, while this class owns the link and obstacle sets and tracks whether they
 * are currently applied to nodes. Version starts at 1 and increases on link, obstacle, activation
 * and override changes. Links and obstacles are registered here but touch tiles only while
 * activated. SetBounds deactivates both, drops adjacency links and rebuilds the grid. Radius,
 * surface-height and normal queries are built on the abstract GetNode and GetNodes, and a debug
 * context holds drawing toggles.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Base.Core;
using Base.Utils;
using Base.Utils.Maths;
using Base.Utils.Dbg;

namespace Base.Levels.Nav.Tiled
{
	public class DbgContextNodeGraph : DbgContext
	{
        [DbgContextField]
        public GraphNode.AreasType AreaType;
        [DbgContextField]
		public bool DepthTest = true;
        [DbgContextField]
		public bool DrawCells = true;
        [DbgContextField]
		public bool DrawLinks = true;

        [DbgContextField]
		public float LinkDisplacement = 0.004f;

		public DbgContextNodeGraph(DbgContext parent, string name, bool enableDraw = false) : base(parent, name, enableDraw)
		{
		}
	}

	public abstract class NodeGraph
	{
		/// <summary>
		/// This static context is created when the class is first used, and creating it looks up
		/// the DebugComponent through GameUtl.
		/// </summary>
		public static DbgContext CtxNodeGraph = new DbgContext(DbgUtil.CtxGeneral, name: "NodeGraph", enableDraw: true, GameUtl.GameComponent<DebugComponent>().GetDebugDraw<GLDebugDraw>());

		public abstract DbgContextNodeGraph CtxGraph {get;}
        public Directions Directions => Tiled.Directions.Get(DimensionsMask);
        public AABB AABB {get; protected set;}
        public NavMeshMap NavMeshMap {get; protected set;}
        public float LinkSnapHeight {get; set;}
		
		public ulong Version {get; protected set;} = 1;

		public abstract int DimensionsMask {get;}
        public abstract Vector3 MinPositionDelta { get; }
        public abstract Vector3 NodeSize { get; }
        protected bool _linksActivated = false;
		protected bool _obstaclesActivated = false;
		public bool LinksActivated => _linksActivated;
		public bool ObstaclesActivated => _obstaclesActivated;

        protected HashSet<NodeLink> _links = new HashSet<NodeLink>();
		protected HashSet<NodeObstacle> _obstacles = new HashSet<NodeObstacle>();

		/// <summary>
		/// CreateNodeGrid is abstract and is called from this base constructor, so it runs before
		/// the subclass constructor body. At that point subclass fields hold only their initializer
		/// values.
		/// </summary>
		protected NodeGraph(NavMeshMap map, AABB aabb, Vector3 nodeSize)
		{
			NavMeshMap = map;
            SetAABBInternal(aabb, nodeSize);
            // The default snap height is half the node height; for example, a node height of 2
            // gives 1.
            LinkSnapHeight = nodeSize.y / 2;
            // _links is still empty here, so this only sets the flag and raises Version to 2.
            ActivateLinks(true);
        }

        protected void SetAABBInternal(AABB aabb, Vector3 nodeSize)
        {
            AABB = aabb.AlignedToMultiple(nodeSize);
            CreateNodeGrid(AABB, nodeSize);
        }
        
        public void SetBounds(AABB aabb)
        {
            // Links and obstacles are taken off the old nodes before the grid is replaced. They
            // stay deactivated afterwards, so the caller must activate them again.
            ActivateLinks(false);
            ActivateObstacles(false);
            // Only adjacency links are dropped, and the remaining links stay in _links.
            _links.RemoveWhere(IsAdjacencyLink);
            SetAABBInternal(aabb, NodeSize);
        }

        public AABB AlignBounds(AABB aabb)
        {
            return aabb.AlignedToMultiple(NodeSize);
        }
        
        public void RemoveNodes(AABB aabb)
        {
	        // The list is copied first because RemoveNode changes the storage that GetNodes
	        // enumerates.
	        foreach (var node in GetNodes(aabb).ToList())
	        {
		        RemoveNode(node);
	        }
        }
        public abstract void CreateNodeGrid(AABB aabb, Vector3 nodeSize);

        public abstract IEnumerable<GraphNode> GetNodes(AABB aabb);

        public IEnumerable<GraphNode> GetNodes(Vector3 pos, float radius, float height)
        {
	        // The box's bottom sits at pos.y and it rises by height. Nodes are then filtered by
	        // horizontal (x, z) distance only. With radius 1, a node offset by (0.8, 0.8) is
	        // inside the box, but its squared distance is 1.28, so it is excluded.
	        var aabb = AABB.FromCenterSize(pos + Vector3.up * height/2, new Vector3(radius*2, height, radius*2));
	        var sqrRadius = radius * radius;
	        return GetNodes(aabb).Where(tile => (tile.Center.x - pos.x).Sqr() + (tile.Center.z - pos.z).Sqr() <= sqrRadius);
        }

        public abstract GraphNode GetNode(Vector3 pos, NodeAreas areas, NodeObstacle obstacleToIgnore, float heightDelta = -1f, GraphNode.AreasType areasType = GraphNode.AreasType.Effective);
        public abstract bool GetNodesAt(Vector3 pos, float heightDelta, List<GraphNode> resultNodes);

        public void AddLink(NodeLink link)
        {
            link.Graph = this;
	        // A duplicate link is not stored twice by the HashSet, but SetToTiles and the Version
	        // bump still run for it.
	        _links.Add(link);
	        link.SetToTiles(_linksActivated);
	        Version++;
        }

        public void RemoveLink(NodeLink link)
        {
            // The link is detached from its tiles before it loses its Graph reference.
            link.SetToTiles(false);
	        _links.Remove(link);
            link.Graph = null;
	        Version++;
        }

        public IEnumerable<NodeLink> GetLinks(AABB aabb)
        {
	        // When links are active they are gathered from the nodes inside the box; otherwise
	        // they come from the whole set. Distinct removes repeats when the same link is reached
	        // through several nodes.
	        var linkEnum = _linksActivated
		        ? GetNodes(aabb).SelectMany(node => node.Links, (node, linkTarget) => linkTarget.Link)
		        : _links;
	        return linkEnum.Distinct().Where(link => aabb.Contains(link.SourcePos) && aabb.Contains(link.TargetPos));
        }

        protected NodeAreas GetWalkableNodeAreas()
        {
	        return new NodeAreas(NavMeshMap.GetWalkableNavAreas().GetBitMask());
        }

        public bool IsAdjacencyLink(NodeLink link)
        {
	        // A link counts as an adjacency link when its Areas are contained in the walkable
	        // areas built from the NavMeshMap bit mask.
	        return GetWalkableNodeAreas().Contains(link.Areas);
        }

        public IEnumerable<NodeLink> GetAdjacencyLinks(AABB aabb)
        {
            return GetLinks(aabb).Where(IsAdjacencyLink);
        }

        public void ActivateLinks(bool activate)
        {
	        // Repeating the current state returns early, without touching links or Version.
	        if (_linksActivated == activate)
		        return;
	        using (new UnityProfilerScope("ActivateLinks"))
	        {
		        _linksActivated = activate;
		        foreach (var link in _links)
		        {
			        link.SetToTiles(activate);
		        }

		        Version++;
	        }
        }
        
        public abstract bool Raycast(Vector3 src, Vector3 dst, NodeAreas areas, NodeObstacle obstacleToIgnore, float heightDelta, bool checkCorners, out Vector3 pos, out Vector3 normal,
	        out float distance, GraphNode.AreasType areasType, Func<GraphNode, Vector3, Vector3, bool> nodeVisited = null);

        public void AddObstacle(NodeObstacle obstacle, bool updateVersion=true)
        {
	        _obstacles.Add(obstacle);
	        // While obstacles are inactive, they are only stored here and get applied later by
	        // ActivateObstacles(true).
	        if(_obstaclesActivated)
	         obstacle.Apply(this, _obstaclesActivated, updateVersion);
	        if(updateVersion)
		        Version++;
        }

        public void RemoveObstacle(NodeObstacle obstacle, bool updateVersion=true)
        {
	        // The obstacle is removed from the nodes before it leaves the set.
	        if(_obstaclesActivated)
		        obstacle.Apply(this, false, updateVersion);
	        _obstacles.Remove(obstacle);
	        if(updateVersion)
		        Version++;
        }
		
		public void ActivateObstacles(bool activate)
		{
			if(_obstaclesActivated == activate)
				return;
				
			_obstaclesActivated = activate;
			foreach(var o in _obstacles)
			{
				// Apply runs without an updateVersion argument, and a single Version bump follows
				// the loop.
				o.Apply(this, activate);
			}
			Version++;
		}

        public abstract void AddNode(GraphNode node);
        public abstract void RemoveNode(GraphNode node);

        public void SetNodeOverrideAreas(Vector3 pos, float radius, float height, NodeAreas mask, NodeAreas? value, NodeObstacle obstacle, bool updateVersion = true)
        {
	        // Every node in the vertical cylinder from GetNodes(pos, radius, height) gets the same
	        // mask and value, and a null value is passed through unchanged.
	        foreach (var n in GetNodes(pos, radius, height))
	        {
		        n.SetOverrideAreas(obstacle, mask, value);
	        }

	        if (updateVersion)
		        Version++;
        }

        /// <returns>global up if no normal found</returns>
        public Vector3 GetSurfaceNormal(Vector3 pos, NodeAreas areas, NodeObstacle obstacleToIgnore, float heightDelta = -1f, GraphNode.AreasType areasType = GraphNode.AreasType.Original)
        {
	        // Unlike GetNode, this query defaults to Original areas.
	        var node = GetNode(pos, areas, obstacleToIgnore, heightDelta, areasType);
	        if (node == null) return Vector3.up;
	        return node.GetSurfaceNormal(pos.x, pos.z);
        }
        
        /// <returns>NaN if no height found</returns>
        public float GetSurfaceY(Vector3 pos, NodeAreas areas, NodeObstacle obstacleToIgnore, float heightDelta = -1f, GraphNode.AreasType areasType = GraphNode.AreasType.Original)
        {
	        // Like GetSurfaceNormal, this defaults to Original areas instead of Effective.
	        var node = GetNode(pos, areas, obstacleToIgnore, heightDelta, areasType);
	        if (node == null) return float.NaN;
	        return node.GetSurfaceY(pos.x, pos.z);
        }

        public void DebugDraw(Color[] debugAreaColors, NodeAreas areas)
        {
	        // Only this method checks CtxGraph.Draw; DebugDrawProper and GenerateDebugData always
	        // run over every node.
	        if(!CtxGraph.Draw) return;
	        foreach (var node in GetNodes(AABB))
		        node.DebugDraw(debugAreaColors, areas);
        }
        
        public void DebugDrawProper()
        {
	        foreach (var node in GetNodes(AABB))
		        node.DebugDrawProper();
        }
        
        public void GenerateDebugData(NodeAreas areas, bool depthTest, float min, float max)
        {
	        foreach (var node in GetNodes(AABB))
		        node.GenerateDebugDrawData(areas, depthTest, min, max);
        }
	}
}
