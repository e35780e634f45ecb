/*
 * Scene component that describes a navigation link in local space and hands it to the level's nav
 * mesh. Enabling registers it and disabling unregisters it. CreateLink and RemoveLink build and
 * drop the NavLink through that nav mesh, so they depend on OnEnable having found one. Once all
 * plot parcels are loaded, the component re-registers.
 */
using System.Collections.Generic;
using Base.Core;
using PhoenixPoint.Common.Levels.MapGeneration;
using UnityEngine;

namespace Base.Levels.Nav
{
    /// <summary>
    /// A negative execution order makes Unity run this component's callbacks before scripts left at
    /// the default order of 0.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public class NavLinkComponent : MonoBehaviour, IPlotLoadable
    {
        public string AreaName;
        public string AgentName;
        public Vector3 LocalStart;
        public Vector3 LocalEnd;
        public bool Bidirectional;
        public float Width;
        public float Cost;
        public NavLink NavLink { get; protected set; }
        protected INavMesh INavMesh;
        /// <summary>
        /// World-space endpoints, recomputed from the current transform on every read.
        /// </summary>
        public Vector3 Start => transform.TransformPoint(LocalStart);
        public Vector3 End => transform.TransformPoint(LocalEnd);

        private void OnEnable()
        {
            // With no level loaded there is nothing to register with, and INavMesh stays unset.
            if (!GameUtl.GameComponent<Game>().HasAnyLevels)
                return;
            INavMesh = GameUtl.LevelComponentOf(gameObject)?.GetComponent<INavMesh>();

            if (INavMesh == null)
            {
                Debug.LogWarning("No Nav system available. NavLink \"" + UnityUtil.GetFindPath(null, transform) + "\" not registered.", this);
                return;
            }

            INavMesh.RegisterNavLinkComponent(this);
        }

        private void OnDisable()
        {
            // The null-conditional covers the case where OnEnable returned early or found no nav
            // mesh.
            INavMesh?.UnregisterNavLinkComponent(this);
        }

        public void CreateLink()
        {
            var navAreas = INavMesh.GetNavAreas(new[] {AreaName});
            var navSettings = INavMesh.GetNavSettings(AgentName);
            var start = Start;
            var end = End;
            NavLink = INavMesh.CreateNavLink(gameObject, start, end, Bidirectional, Width, Cost, navAreas, navSettings);
            // Parenting the holder under this transform makes it move with this object and be
            // destroyed along with it.
            NavLink.GetHolder()?.transform.SetParent(transform);
        }

        public void RemoveLink()
        {
            INavMesh.RemoveNavLink(NavLink);
            NavLink = null;
        }

        public void UpdateLinkPosition()
        {
            // Unregisters and then registers again with the same nav mesh. This runs once all plot
            // parcels have loaded.
            INavMesh.UnregisterNavLinkComponent(this);
            INavMesh.RegisterNavLinkComponent(this);
        }

        public void OnAllPlotParcelsLoaded(List<Transform> parcels, Transform myParcel, MapPlot plot)
        {
            UpdateLinkPosition();
        }
    }
}
