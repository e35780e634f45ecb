using PhoenixPoint.Common.Levels.Missions;

namespace PhoenixPoint.Geoscape.Core
{
    /// <summary>
    /// A custom mission that a reward starts at its site; the event IDs name the follow-up events
    /// for a win or a loss, and KeepEventID the event that stays on the site meanwhile.
    /// </summary>
    public class RewardStartCustomMission
    {
        public CustomMissionTypeDef MissionTypeDef;

        public string WonEventID;

        public string LostEventID;

        public string KeepEventID;
    }
}
