/*
 * Bundles the inputs to a nav mesh update: bounds, root transform, input sources, a completion
 * callback and an optional output scene data list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Base.Levels.Nav
{
    public class NavMeshUpdateParams
    {
        public Bounds Bounds;
        public Transform Root;
        public Action OnUpdateComplete;
        public List<NavMeshSceneDataSource> InputDataSources;
        public bool GenerateOutputSceneData;
        public List<NavMeshSceneData> OutputSceneData;
    }
}
