using UnityEngine;

namespace Base.Levels.Nav
{
    /// <summary>
    /// Recorded nav mesh data to build from, with where its recording is placed now.
    /// </summary>
    public class NavMeshSceneDataSource
    {
        public Vector3 Position;
        public Quaternion Rotation = Quaternion.identity;
        public NavMeshSceneData NavMeshSceneData;
    }
}
