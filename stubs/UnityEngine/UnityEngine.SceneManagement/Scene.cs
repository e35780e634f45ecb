// Stand-in of the Unity engine's Scene: a handle to a loaded scene and its root GameObjects.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly SceneManager.SceneData data;

        internal Scene(SceneManager.SceneData data)
        {
            this.data = data;
        }

        internal SceneManager.SceneData Data => data;

        public int handle => data?.Handle ?? 0;

        public string name => data?.Name;

        public string path => data?.Path;

        public bool isLoaded => data != null && data.IsLoaded;

        public bool IsValid() => data != null && data.IsLoaded;

        /// <summary>
        /// A default Scene gives an empty array here, where Unity throws for a scene that is not
        /// valid.
        /// </summary>
        public GameObject[] GetRootGameObjects() =>
            data == null ? new GameObject[0] : data.Roots.Select(t => t.gameObject).ToArray();

        public override bool Equals(object other) => other is Scene scene && scene.handle == handle;

        public override int GetHashCode() => handle;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.handle == rhs.handle;

        public static bool operator !=(Scene lhs, Scene rhs) => lhs.handle != rhs.handle;
    }
}
