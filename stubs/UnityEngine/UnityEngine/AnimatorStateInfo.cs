// Stand-in of the Unity engine's AnimatorStateInfo and AnimatorClipInfo: what an Animator reports of its current state and clips.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly int _hash;

        internal AnimatorStateInfo(int hash, float normalizedTime, float length, float speed, bool loop)
        {
            _hash = hash;
            this.normalizedTime = normalizedTime;
            this.length = length;
            this.speed = speed;
            this.loop = loop;
        }

        public float normalizedTime { get; }
        public float length { get; }
        public float speed { get; }
        public float speedMultiplier => 1f;
        public bool loop { get; }
        public int fullPathHash => _hash;
        public int shortNameHash => _hash;
        public int nameHash => _hash;
        public int tagHash => 0;

        public bool IsName(string name) => _hash != 0 && Hash(name) == _hash;

        public bool IsTag(string tag) => false;

        /// <summary>A stable hash of a name (FNV-1a), the same in every run; zero is kept for "no state".</summary>
        internal static int Hash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? string.Empty) h = (h ^ c) * 16777619;
                return h == 0 ? 1 : (int)h;
            }
        }
    }

    public struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip, float weight)
        {
            this.clip = clip;
            this.weight = weight;
        }

        public AnimationClip clip { get; }
        public float weight { get; }
    }
}
