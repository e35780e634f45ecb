using System;
using Base.Serialization.General;

namespace Base.Platforms
{
    /// <summary>
    /// How many times an achievement needs a game event notified.
    /// </summary>
    [Serializable]
    [SerializeType(Embedded = true)]
    public class AchievementNotifyTarget
    {
        [SerializeMember]
        public AchievementNotifyDef AchievementNotifyDef;
        [SerializeMember]
        public uint TargetCount = 1;
    }
}
