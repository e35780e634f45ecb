/*
 * Shared helpers for BreachEntrance and ConditionalDoorway. They find a named child, merge its
 * colliders into one box, test that box against neighbouring parcels, and ask the level's
 * TacticalMap to rebuild navigation over the box. The entrance classes use the first three during
 * parcel loading and UpdatePassability on entering play.
 */
using System.Collections.Generic;
using Base.Core;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
    public static class EntranceUtils
    {
        /// <summary>
        /// Looks only at direct children, in sibling order, and returns the first whose upper-cased
        /// name starts with the token; the token is not upper-cased, so callers pass it in
        /// capitals. With no match, shutState is null and the result is false.
        /// </summary>
        public static bool GetEntranceObject(Transform entrance, string startsWithToken, out Transform shutState)
        {
            shutState = null;
            foreach (Transform item in entrance)
            {
                if (item.name.ToUpper().StartsWith(startsWithToken))
                {
                    shutState = item;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unions the bounds of every collider under entrance, inactive ones included, starting
        /// from the first; with no colliders it logs a warning and returns default bounds with
        /// false.
        /// </summary>
        public static bool GetBounds(Transform entrance, out Bounds result)
        {
            Collider[] colliders = entrance.GetComponentsInChildren<Collider>(includeInactive: true);
            if (colliders.Length != 0)
            {
                result = colliders[0].bounds;
                for (int i = 1; i < colliders.Length; i++)
                {
                    result.Encapsulate(colliders[i].bounds);
                }

                return true;
            }

            Debug.LogWarning("EntranceUtils.GetBounds: Entrance has no colliders in children: " + entrance, entrance);
            result = default(Bounds);
            return false;
        }

        public static bool ClipsWithOtherParcels(Bounds entranceBounds, List<Transform> parcels, Transform myParcel, bool debugBoxes = false)
        {
            // Bounds is a value type, so these edits change only the local copy. For example, with
            // extents (1,1,1) and centre y 0, the box becomes extents (1.5,0.5,1.5) at y 0.25: one
            // unit wider in x and z, with its bottom raised by 0.75 and its top lowered by 0.25.
            entranceBounds.extents += new Vector3(0.5f, -0.5f, 0.5f);
            entranceBounds.center += new Vector3(0f, 0.25f, 0f);
            MapParcelPositionComponent myPosition = myParcel.GetComponent<MapParcelPositionComponent>();
            // When the entrance's own parcel is fake, the result is always false.
            if (myPosition.ParcelPosition.Fake)
            {
                return false;
            }

            Bounds myBounds = myPosition.ParcelPosition.GetBounds();
            foreach (Transform parcel in parcels)
            {
                // Skips the entrance's own parcel and any fake parcel.
                if (!(parcel == myParcel))
                {
                    MapParcelPositionComponent otherPosition = parcel.GetComponent<MapParcelPositionComponent>();
                    if (otherPosition.ParcelPosition.Fake)
                    {
                        continue;
                    }

                    Bounds otherBounds = otherPosition.ParcelPosition.GetBounds();
                    // The comparison is horizontal only. A parcel whose centre and size match this
                    // one's in x and z to within 0.1 units (0.01 squared) is ignored even if the
                    // box touches it, as with one stacked directly above or below. Any other
                    // parcel that the expanded box intersects makes the result true.
                    Vector3 centreOffset = myBounds.center - otherBounds.center;
                    centreOffset.y = 0f;
                    Vector3 sizeDifference = myBounds.size - otherBounds.size;
                    sizeDifference.y = 0f;
                    if ((!(centreOffset.sqrMagnitude > 0.01f) && !(sizeDifference.sqrMagnitude > 0.01f)) || !entranceBounds.Intersects(otherBounds))
                    {
                        continue;
                    }

                    return true;
                }
            }

            return false;
        }

        public static void UpdatePassability(Transform entrance, Bounds bounds, bool debugBoxes = false)
        {
            // Zero-size bounds, such as the default an entrance keeps when it found nothing,
            // request no update; the 0.0001 threshold on squared size means a diagonal under 0.01
            // units.
            if (bounds.size.sqrMagnitude > 0.0001f)
            {
                // The request goes to the TacticalMap on the level that owns the entrance,
                // carrying the bounds and a text naming the entrance.
                GameUtl.LevelOf(entrance.gameObject).GetComponent<TacticalMap>().RequestMapUpdate(new TacticalMap.MapUpdateRequest(bounds, "BreachEntrance ot ConditionalDoorway " + entrance.name + " entered play."));
            }
        }
    }
}
