/*
 * Describes one ground marker: its type, its starting position, rotation and scale, and its nav
 * areas. A visual instance and the owning TacticalGroundMarkers are attached after construction.
 * SetVisualObjectActive combines the requested state with the owner's IsEnabled flag, so both
 * setters must have been called first.
 */
using Base.Levels.Nav;
using Base.Utils.Maths;
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    public class GroundMarker
    {
        public GameObject VisualObject { get; private set; }
        public TacticalGroundMarkers TacticalGroundMarkers { get; private set; }
        public Vector3 StartPos;
        public Quaternion StartRot;
        public Vector3 StartScale;
        public GroundMarkerType Type;
        public NavAreas Areas;

        public GroundMarker(GroundMarkerType type)
        {
            Type = type;
            // Only the scale is set; position and rotation keep their default values.
            this.StartScale = Vector3.one;
        }

        public GroundMarker(GroundMarkerType type, Vector3 pos, float rot = 0)
        {
            Type = type;
            StartPos = pos;
            // rot is a yaw in degrees around the vertical axis; 90, for example, turns the marker
            // to face +X.
            StartRot = Quaternion.Euler(new Vector3(0, rot, 0));
            // Scale is left as NaN here, unlike the other constructors, which use one.
            StartScale = Utl.Vector3NaN;
        }

        public GroundMarker(GroundMarkerType type, Vector3 pos, Vector3 direction)
            : this(type, pos, direction, Vector3.up)
        { }

        public GroundMarker(GroundMarkerType type, Vector3 pos, Vector3 direction, Vector3 up)
            : this(type, pos, direction, up, Vector3.one) { }
        public GroundMarker(GroundMarkerType type, Vector3 pos, Vector3 direction, Vector3 up, Vector3 scale)
        {
            Type = type;
            StartPos = pos;
            // The marker faces along direction, with up as its upward hint; the shorter overloads
            // pass world up and unit scale.
            StartRot = Quaternion.LookRotation(direction, up);
            StartScale = scale;
        }

        public void SetVisualObject(GameObject instance)
        {
            this.VisualObject = instance;
        }

        public void SetTacticalGroundMarkers(TacticalGroundMarkers tacticalGroundMarkers)
        {
            this.TacticalGroundMarkers = tacticalGroundMarkers;
        }

        public void SetVisualObjectActive(bool active)
        {
            // Stays hidden while the owning marker set is disabled, even when active is true.
            this.VisualObject.SetActive(active && this.TacticalGroundMarkers.IsEnabled);
        }
    }
}
