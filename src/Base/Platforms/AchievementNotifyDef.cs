using Base.Defs;
using UnityEngine;

namespace Base.Platforms
{
    /// <summary>
    /// A game event that achievements count, notified through PlatformAchievements.NotifyGameEvent.
    /// </summary>
    [CreateAssetMenu(fileName = "AchievementNotifyDef", menuName = "Defs/Platforms/AchievementNotify")]
    public class AchievementNotifyDef : BaseDef
    {
    }
}
