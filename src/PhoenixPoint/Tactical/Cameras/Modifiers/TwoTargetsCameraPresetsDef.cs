/*
 * A def asset, made from the editor's asset menu, that lists camera framings for two targets: each
 * preset places both targets at points in the viewport and sets how far the camera looks down.
 */
using System;
using System.Collections.Generic;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Cameras.Modifiers
{
    /// <summary>
    /// Framings for a camera that shows two targets; the modifier takes the least obstructed one.
    /// </summary>
    [CreateAssetMenu(fileName = "TwoTargetsCameraPresetsDef", menuName = "Defs/Cameras/TwoTargetsCameraPresetsDef")]
    public class TwoTargetsCameraPresetsDef : BaseDef
    {
        [Serializable]
        public class Preset
        {
            [Tooltip("Where the first target appears, in viewport coordinates (0,0 bottom left, 1,1 top right)")]
            public Vector2 P1 = new Vector2(0.35f, 0.4f);
            [Tooltip("Where the second target appears, in viewport coordinates")]
            public Vector2 P2 = new Vector2(0.65f, 0.4f);
            [Tooltip("How far the camera looks down, in degrees")]
            public float Tilt = 15f;
        }

        /// <summary>
        /// Starts empty; the framings come from the asset's saved data.
        /// </summary>
        public List<Preset> Presets = new List<Preset>();
    }
}
