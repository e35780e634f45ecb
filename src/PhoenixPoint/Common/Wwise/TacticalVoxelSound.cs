/*
 * Wraps a voxel effect's Wwise audio. When enabled, it registers its sound banks for loading with
 * the bank tracker of the game's AudioManager. Callers then start or stop the sound and drive one
 * RTPC on a game object they pass in. IsPlaying records whether the last triggered event was the
 * start or one of the two stops.
 */
using System.Collections.Generic;

using AK.Wwise;

using Base.Audio;
using Base.Core;
using Base.Defs;
using Base.Levels;

using PhoenixPoint.Common.Entities.Items;

using UnityEngine;

namespace PhoenixPoint.Common.Wwise
{
    public class TacticalVoxelSound : MonoBehaviour
    {
        [SerializeField]
        private List<Bank> _soundBanks;
        [SerializeField]
        private AK.Wwise.Event _startEvent;
        [SerializeField]
        private AK.Wwise.Event _stopEvent_FadeOut;
        [SerializeField]
        private AK.Wwise.Event _stopEvent_Special;
        [SerializeField]
        private RTPC _param;

        public bool IsPlaying { get; private set; }

        private void OnEnable()
        {
            // An unset or empty bank list is logged as an error and nothing is registered, but the
            // component stays enabled.
            if (_soundBanks == null || _soundBanks.Count == 0)
            {
                Debug.LogError("Invalid " + GetType().Name, gameObject);
                return;
            }

            WwiseBanksEventsTracker wwiseBanksEventsTracker = GameUtl.Game().GetComponent<AudioManager>().WwiseBanksEventsTracker;
            foreach (Bank bank in _soundBanks)
            {
                wwiseBanksEventsTracker.RegisterBankForLoad(bank, gameObject, null);
            }
        }

        /// <summary>
        /// Events are posted on gameObj, not on this component's object. An enum value outside the
        /// three cases changes neither IsPlaying nor the audio.
        /// </summary>
        public void TriggerEvent(GameObject gameObj, TacticalVoxelSoundEvent ev)
        {
            switch (ev)
            {
                case TacticalVoxelSoundEvent.Start:
                    IsPlaying = true;
                    _startEvent.Post(gameObj);
                    break;

                case TacticalVoxelSoundEvent.Stop_FadeOut:
                    IsPlaying = false;
                    _stopEvent_FadeOut.Post(gameObj);
                    break;

                case TacticalVoxelSoundEvent.Stop_Special:
                    IsPlaying = false;
                    _stopEvent_Special.Post(gameObj);
                    break;
            }
        }

        public void SetParam(GameObject gameObj, float value)
        {
            // The RTPC value is set for the passed game object.
            _param.SetValue(gameObj, value);
        }
    }
}
