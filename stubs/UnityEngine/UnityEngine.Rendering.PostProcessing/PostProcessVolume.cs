// Stand-in of the engine maker's post-processing stack (UnityEngine.Rendering.PostProcessing PostProcessVolume): keeps its profile and weight; `profile` gives the volume's own copy of the shared profile, made on first use. Nothing is drawn.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
        private PostProcessProfile _instance;

        public PostProcessProfile sharedProfile { get; set; }
        public float weight { get; set; } = 1f;

        public PostProcessProfile profile
        {
            get
            {
                if (_instance == null && sharedProfile != null) _instance = sharedProfile.Copy();
                return _instance;
            }
            set => _instance = value;
        }
    }
}
