/*
 * Navigation mesh contract covering settings lookup, obstacles and nav links, area queries,
 * position checks, raycasts, path requests, bounds, mesh updates and walkability checks. Most
 * queries take a NavAreas value that limits which areas count.
 */
using System;
using System.Collections.Generic;
using Base.Utils;
using UnityEngine;

namespace Base.Levels.Nav
{
    public interface INavMesh
    {
        NavMeshMap NavMeshMap { get; }

        NavSettings GetNavSettings(string name);
        UnityEngine.Vector3 MinPositionDelta(NavAreas areas);
        NavObstacle CreateNavObstacle(GameObject holder, NavSettings settings);
        NavLink CreateNavLink(GameObject holder, Vector3 start, Vector3 end, bool bidirectional, float width, float cost, NavAreas areas, NavSettings settings);
        void RemoveNavLink(NavLink link);
        NavAreas GetNavAreas(params string[] areaNames);
        /// <summary>
        /// This query and ValidPosition share the same defaults: maxDist is 0.25 and
        /// ignoreObstacles is false.
        /// </summary>
        NavAreas GetNavMeshAreaAt(Vector3 pos, NavAreas validAreas, float maxDist = 0.25f, bool ignoreObstacles = false);
        bool ValidPosition(Vector3 pos, NavAreas validAreas, float maxDist = 0.25f, bool ignoreObstacles = false);
        bool Raycast(Vector3 @from, Vector3 to, NavAreas validAreas, bool ignoreNavObstacles);
        /// <summary>
        /// Overload that also returns the hit position, normal and distance through out parameters.
        /// </summary>
        bool Raycast(Vector3 @from, Vector3 to, NavAreas validAreas, out UnityEngine.Vector3 pos, out UnityEngine.Vector3 normal, out float distance, bool ignoreNavObstacles);
        /// <summary>
        /// Returns void, so the caller gets nothing back from this call itself.
        /// </summary>
        void CalculatePath(NavMeshPathRequest request);
        /// <summary>
        /// Bounds is nullable, so null is an accepted argument.
        /// </summary>
        IEnumerable<NavLink> GetNavLinks(Bounds? bounds);
        void SetBounds(Bounds bounds);
        IEnumerable<Type> GetExpectedSceneDataTypes();

        void UpdateNavMesh(NavMeshUpdateParams updateParams);
        bool IsUpdatingNavMesh();

        void RegisterNavLinkComponent(NavLinkComponent component);
        void UnregisterNavLinkComponent(NavLinkComponent component);

        /// <summary>
        /// Returns an ErrorCode instead of a bool for the bounds and areas checked.
        /// </summary>
        ErrorCode CheckWalkability(Bounds bounds, NavAreas areas);
    }
}
