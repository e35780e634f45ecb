/*
 * Options for one navigation request. The shared Defaults instance is built once, and every new
 * instance starts with the TacticalPathProcessor default processor list.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using PhoenixPoint.Tactical.Levels;
using Base.Utils.Maths;

namespace PhoenixPoint.Tactical.Entities
{
    public class NavigationSettings
    {
        /// <summary>
        /// This is one static instance shared by every caller, so changing a field on it changes
        /// what all callers that read Defaults get.
        /// </summary>
        public static readonly NavigationSettings Defaults = new NavigationSettings();

        public bool SnapToGridOnFinish = true;
        public bool CostsAPToActor = true;

        public bool UpdateNavigationPerceptionRange = true;
        public float OverrideNavigationPerceptionRange = -1; //!< -1 if not overriden

        public bool SkipUncarveOnStart;
        public bool SkipCarveOnEnd;

        public bool ClearAnimatorParamsWhenDone = true;
        public bool PathRequestPostProcess = true;
        public bool NavMeshPostProcess = true;
        public bool WaitForBeingOverwatchTarget = true;
        public bool LimitPathLength;
        public List<TacticalPathProcessor> PathProcessors;
        public bool AccountForAnimationOffsets = true;
        public List<UnityEngine.Vector3> OverridePath;
        public bool AccountForInplaceTurns;
        public bool TriggerOverwatch;

        public NavigationSettings()
        {
            PathProcessors = TacticalPathProcessor.DefaultPathProcessors;
        }

        public void SetPathProcessors(params TacticalPathProcessor[] processors)
        {
            // Replaces the current list instead of appending to it; calling with no arguments
            // leaves an empty processor list.
            PathProcessors = processors.ToList();
        }
    }
}
