/*
 * Listener for the tactical result screen level. When the level enters Playing, it reads the
 * level's params as a TacticalGameResult. It then wires the first Button under the Canvas to
 * finish the level with that result when clicked.
 */
using Base;
using Base.Core;
using Base.Levels;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PhoenixPoint.Common.Levels
{
    public class TacticalGameResultLevelController : MonoBehaviour, ILevelStateListener
    {
        public int LevelListenerPriority
        {
            get
            {
                return -100;
            }
        }

        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            if (newState == Level.State.Playing)
            {
                OnLevelEnteredPlay(level);
            }
        }

        private void OnLevelEnteredPlay(Level level)
        {
            var game = GameUtl.Game().GetComponent<PhoenixGame>();
            // Direct cast: params of another type throw InvalidCastException, while null passes
            // through and skips the wiring below.
            TacticalGameResult gameResult = (TacticalGameResult)level.LevelParams;
            if (gameResult != null)
            {
                // The listener captures game and gameResult, and each entry into Playing adds one
                // more listener to the button.
                GameObject.Find("Canvas").GetComponentInChildren<Button>().onClick.AddListener(delegate
                {
                    game.FinishLevel(gameResult);
                }
                );
            }
        }
    }
}
