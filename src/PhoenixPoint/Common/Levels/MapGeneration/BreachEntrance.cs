/*
 * Chooses, once every parcel of a map plot is loaded, whether a breach point shows its tunnel or
 * its solid wall, then has the tactical map re-evaluate navigation over that area.
 * OnAllPlotParcelsLoaded finds the TUNNEL and WALL children and turns both on. It then hides one
 * of them, based on the plot's remaining breach-point budget and on whether the tunnel's collider
 * bounds reach into another parcel. The chosen bounds are kept in _navBounds for OnEnterPlay to
 * hand to EntranceUtils.UpdatePassability. If that runs before the parcel callback, the bounds are
 * still zero-size and no update is requested.
 */
using System.Collections.Generic;
using Base.Entities;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
    [SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
    public class BreachEntrance : TacticalActorBase, IPlotLoadable
    {
        /// <summary>
        /// Area whose navigation is refreshed on entering play; it stays default, with zero size,
        /// when no tunnel bounds were found, and that suppresses the refresh.
        /// </summary>
        private Bounds _navBounds = default(Bounds);

        public BreachEntranceDef BreachEntranceDef => (BreachEntranceDef)base.BaseDef;

        public void OnAllPlotParcelsLoaded(List<Transform> parcels, Transform myParcel, MapPlot plot)
        {
            // Reset so that a repeated call which finds no tunnel bounds never reuses bounds from
            // an earlier run.
            _navBounds = default(Bounds);
            Transform tunnel;
            Transform wall;
            if (EntranceUtils.GetEntranceObject(base.transform, "TUNNEL", out tunnel) && EntranceUtils.GetEntranceObject(base.transform, "WALL", out wall))
            {
                // Both are switched on first so each branch below only has to hide one of them; on
                // the paths where bounds are missing, both stay visible.
                tunnel.gameObject.SetActive(value: true);
                wall.gameObject.SetActive(value: true);
                // The breach-point count lives on the plot, so every entrance handed that plot
                // draws from the same budget; at zero the wall stays and _navBounds stays empty.
                if (plot.RemainingBreachPoints == 0)
                {
                    tunnel.gameObject.SetActive(value: false);
                    Debug.Log("BreachEntrance: out of breach points for '" + this + "'.", this);
                }
                else if (EntranceUtils.GetBounds(tunnel, out var tunnelBounds))
                {
                    // A tunnel that reaches into a neighbouring parcel is hidden, leaving the wall
                    // in place without spending a breach point.
                    if (EntranceUtils.ClipsWithOtherParcels(tunnelBounds, parcels, myParcel))
                    {
                        tunnel.gameObject.SetActive(value: false);
                    }
                    else
                    {
                        wall.gameObject.SetActive(value: false);
                        // Only a tunnel that is actually opened spends a point; for example, a
                        // plot at 2 allows two more tunnels before later entrances keep their
                        // walls.
                        plot.RemainingBreachPoints--;
                        Debug.Log("BreachEntrance: Placed tunnel on '" + this + "'. Remaining breach points: " + plot.RemainingBreachPoints, this);
                    }

                    // Set for both the clipped and the opened outcome, so the area is re-evaluated
                    // whichever child ended up active.
                    _navBounds = tunnelBounds;
                }
            }
            else
            {
                Debug.LogWarning("BreachEntrance: There is no door below script transform: " + this, this);
            }
        }

        protected override void OnEnterPlay()
        {
            base.OnEnterPlay();
            EntranceUtils.UpdatePassability(base.transform, _navBounds, debugBoxes: true);
        }

        public override void Initialize()
        {
            base.Initialize();
        }
    }
}
