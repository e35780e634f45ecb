/*
 * Abstract definition that turns director parameters into a list of focus points and a single
 * midpoint.
 */
using System.Collections.Generic;
using Base.Defs;
using UnityEngine;

namespace Base.Cameras
{
    public abstract class ActionCamFocusDef : BaseDef
    {
        public abstract List<Vector3> GetAllPoints(CameraDirectorParams directorParams);
        public abstract Vector3 GetMidPoint(CameraDirectorParams directorParams);
    }
}
