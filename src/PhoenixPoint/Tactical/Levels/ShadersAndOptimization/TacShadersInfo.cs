/*
 * Caches the shader property ID for the tactical cursor position.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.ShadersAndOptimization
{
    public static class TacShadersInfo
    {       
        public static readonly int TacticalCursorPosition = Shader.PropertyToID("_TacticalCursorPosition");
    }
}
