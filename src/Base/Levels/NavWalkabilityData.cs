/*
 * Per-agent walkability set up by name. NavMeshMap.InitWalkability fills the two non-serialized
 * fields from INavMesh at Awake.
 */
using System;
using Base.Levels.Nav;
using UnityEngine;

namespace Base.Levels
{
    [Serializable]
    public class NavWalkabilityData
    {
        public string NavAgentName;
        public string[] WalkableNavAreaNames;
        public LayerMask WalkableLayers;

        [NonSerialized]
        public NavSettings AgentNavSettings;
        [NonSerialized]
        public NavAreas WalkableNavArea;
    }
}
