/*
 * Level state listener with priority 0 whose state-change handler has an empty body, so it does
 * nothing on any level state change.
 */
using Base.Levels;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Home.View;
using PhoenixPoint.Home.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Common.Levels
{
    public class RecreatePlotLevelController : MonoBehaviour, ILevelStateListener
    {
        public int LevelListenerPriority
        {
            get
            {
                return 0;
            }
        }

        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
        }
    }
}
