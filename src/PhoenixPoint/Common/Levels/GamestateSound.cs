/*
 * Component that hands the sound setup in its GamestateSoundDef to the game's AudioManager during
 * Awake. It registers itself for init, queues each bank for loading, and registers start and stop
 * events against its own GameObject. Wwise states and switches are applied right away instead of
 * being registered. On destroy it reports the destroyed GameObject to the same tracker. Init is an
 * empty coroutine that subclasses can override.
 */
using System.Collections.Generic;
using Base;
using Base.Audio;
using Base.Core;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Common.Levels
{
    public class GamestateSound : MonoBehaviour
    {
        public GamestateSoundDef SoundDef;

        public int LevelListenerPriority
        {
            get
            {
                return 1000;
            }
        }

        private void OnDestroy()
        {
            var audioMng = GameUtl.GameComponent<AudioManager>();
            if (audioMng != null)
            {
                audioMng.WwiseBanksEventsTracker.OnSoundObjectDestroyed(gameObject);
            }
        }

        public virtual IEnumerator<NextUpdate> Init()
        {
            yield break;
        }

        private void Awake()
        {
            GameObject game = GameUtl.Game();
            // Nothing is registered when GameUtl.Game() returns null.
            if (game == null)
            {
                return;
            }

            // An inactive object or a missing def only logs a warning and registers nothing.
            if (!gameObject.activeSelf || SoundDef == null)
            {
                Debug.LogWarning(string.Format("inactive gamestate {0} no sound loaded from here", this), gameObject);
                return;
            }

            AudioManager audioMng = game.GetComponent<AudioManager>();
            if (audioMng == null)
            {
                return;
            }

            audioMng.WwiseBanksEventsTracker.RegisterGameStateSoundForInit(this);

            foreach (AK.Wwise.Bank bank in SoundDef.GamestateSoundsBanks)
            {
                audioMng.WwiseBanksEventsTracker.RegisterBankForLoad(bank, gameObject, null);
            }
            foreach (AK.Wwise.Event startEvent in SoundDef.StartEvents)
            {
                audioMng.WwiseBanksEventsTracker.RegisterEventOnStart(startEvent, gameObject);
            }
            // Wwise states are global, so they are set immediately with no emitter; the switches
            // below are set on this GameObject.
            foreach (AK.Wwise.State state in SoundDef.StartStates)
            {
                AkSoundEngine.SetState(state.GroupId, state.Id);
            }
            foreach (AK.Wwise.Switch @switch in SoundDef.StartSwitches)
            {
                AKRESULT akresult = AkSoundEngine.SetSwitch(@switch.GroupId, @switch.Id, gameObject);
                // A failed switch is logged, and the loop carries on with the remaining switches.
                if (akresult != AKRESULT.AK_Success)
                {
                    Debug.LogError(string.Format("Setting switch resulted with error {0}, for emitter {1}", akresult, gameObject.name), gameObject);
                }
            }
            // Stop events are only registered here and fire on unload, not now.
            foreach (AK.Wwise.Event stopEvent in SoundDef.StopEvents)
            {
                audioMng.WwiseBanksEventsTracker.RegisterEventOnUnload(stopEvent, gameObject);
            }
        }
    }
}
