/*
 * Decides, after all plot parcels load, whether an opening shows a working door or a blocking
 * piece, then has the tactical map re-evaluate passability there on entering play. The door is
 * kept only when its collider bounds reach into another non-fake parcel; otherwise the block
 * stays. The chosen bounds are stored for OnEnterPlay, so the parcel callback has to run first for
 * any map update to be requested.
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
    public class ConditionalDoorway : TacticalActorBase, IPlotLoadable
    {
        private Bounds _navBounds = default(Bounds);

        public ConditionalDoorwayDef ConditionalDoorwayDef => (ConditionalDoorwayDef)base.BaseDef;

        public void OnAllPlotParcelsLoaded(List<Transform> parcels, Transform myParcel, MapPlot plot)
        {
            // Cleared so that a failed lookup leaves zero-size bounds, and therefore no map
            // update.
            _navBounds = default(Bounds);
            Transform door;
            Transform block;
            if (EntranceUtils.GetEntranceObject(base.transform, "DOOR", out door) && EntranceUtils.GetEntranceObject(base.transform, "BLOCK", out block))
            {
                door.gameObject.SetActive(value: true);
                block.gameObject.SetActive(value: true);
                if (EntranceUtils.GetBounds(door, out var doorBounds))
                {
                    // This is the opposite rule to the breach tunnel: overlap with a neighbouring
                    // parcel keeps the door and hides the block.
                    if (EntranceUtils.ClipsWithOtherParcels(doorBounds, parcels, myParcel, debugBoxes: true))
                    {
                        block.gameObject.SetActive(value: false);
                    }
                    else
                    {
                        door.gameObject.SetActive(value: false);
                    }

                    // Stored for both outcomes; when the bounds lookup fails, both children remain
                    // active and nothing is stored.
                    _navBounds = doorBounds;
                }
                else
                {
                    Debug.LogWarning("ConditionalDoorway: Failed to get bounds on " + this, this);
                }
            }
            else
            {
                Debug.LogWarning("ConditionalDoorway: There is no door below script transform: " + this, this);
            }
        }

        protected override void OnEnterPlay()
        {
            base.OnEnterPlay();
            EntranceUtils.UpdatePassability(base.transform, _navBounds);
        }

        public override void Initialize()
        {
            base.Initialize();
        }
    }
}
