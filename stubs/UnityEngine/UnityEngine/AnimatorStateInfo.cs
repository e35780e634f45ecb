// Stand-in of the Unity engine's AnimatorStateInfo and AnimatorClipInfo: what an Animator reports of its current state and clips.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int hash, float normalizedTime, float length, bool loop, string tag = null)
        {
            fullPathHash = hash;
            tagHash = string.IsNullOrEmpty(tag) ? 0 : Hash(tag);
            this.normalizedTime = normalizedTime;
            this.length = length;
            this.loop = loop;
        }

        public float normalizedTime { get; }
        public float length { get; }
        public bool loop { get; }
        public int fullPathHash { get; }
        public int tagHash { get; }

        public bool IsName(string name) => fullPathHash != 0 && Hash(name) == fullPathHash;

        /// <summary>Whether the state carries that tag in its controller.</summary>
        public bool IsTag(string tag) => tagHash != 0 && Hash(tag) == tagHash;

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
        internal AnimatorClipInfo(AnimationClip clip)
        {
            this.clip = clip;
        }

        public AnimationClip clip { get; }
    }
}
