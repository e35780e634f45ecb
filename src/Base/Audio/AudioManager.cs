/*
 * Routes audio events from the Eventus system to Wwise and keeps each mixer's volume in sync with
 * saved options. Init registers the event handler and queues the def's always-loaded banks with
 * WwiseBanksEventsTracker. It also builds one SoundVolume per mixer and applies stored levels once
 * options are loaded. Level state changes drive the tracker: start events play after a level goes
 * from Loaded to Playing, and end events play when it unloads. Volume changes update the in-memory
 * level and the Wwise RTPC, but reach the options only through SaveAudioLevels.
 */
using AK.Wwise;
using Base.Audio;
using Base.Core;
using Base.Defs;
using Base.Eventus;
using Base.Levels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Utils;
using Base.Utils.GameConsole;
using UnityEngine;


namespace Base.Audio
{
    /// <summary>
    /// Wraps a uint; the implicit conversion lets a plain uint be passed wherever an AudioUniqueID
    /// is expected.
    /// </summary>
    public struct AudioUniqueID
    {
        public uint ID;

        public AudioUniqueID(uint id)
        {
            ID = id;
        }

        public static implicit operator AudioUniqueID(uint id)
        {
            return new AudioUniqueID(id);
        }
    }

    /// <summary>
    /// The negative order makes Unity run this script's callbacks before scripts with the default
    /// order of 0.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class AudioManager : MonoBehaviour, ILevelStateListener, IDebugInfoWriter
    {
        public AudioManagerDef AudioDef;

        /// <summary>
        /// Each RTPC property forwards to the def and yields null when no def is assigned.
        /// </summary>
        public RTPC MasterVolumeRTPC => AudioDef?.MasterVolumeRTPC;
        public RTPC MusicVolumeRTPC => AudioDef?.MusicVolumeRTPC;
        public RTPC SFXVolumeRTPC => AudioDef?.SFXVolumeRTPC;
        public RTPC VoicesVolumeRTPC => AudioDef?.VoicesVolumeRTPC;
        public RTPC EnvironmentVolumeRTPC => AudioDef?.EnvironmentVolumeRTPC;
        public RTPC UIVolumeRTPC => AudioDef?.UIVolumeRTPC;

        public List<Bank>  AlwaysLoadedSoundBanks => AudioDef?.AlwaysLoadedSoundBanks;

        /// <summary>
        /// Holds one entry per mixer, filled in Init; every lookup below indexes it directly.
        /// </summary>
        private Dictionary<MixerKey, SoundVolume> _mixers = new Dictionary<MixerKey, SoundVolume>();
        private OptionsComponent _optionsComponent;

        /// <summary>
        /// Looked up once on first access and then cached.
        /// </summary>
        public OptionsComponent OptionsComponent => _optionsComponent ?? (_optionsComponent = GameUtl.GameComponent<OptionsComponent>());

        /// <summary>
        /// SettingName serves as the stem of the stored option name and as the name that console
        /// commands match. Volume stays 1 until InitAudioLevels or SetAudioLevel replaces it.
        /// </summary>
        public class SoundVolume
        {
            public RTPC WwiseSetting;
            public string SettingName;
            public float Volume;

            public SoundVolume(string Name, RTPC WwiseRTPC)
            {
                SettingName = Name;
                WwiseSetting = WwiseRTPC;
                Volume = 1;
            }
        }

        public WwiseBanksEventsTracker WwiseBanksEventsTracker = new WwiseBanksEventsTracker();

        public int LevelListenerPriority => 0;

        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            // On unloading, only the end events play, and the method returns before the Playing
            // check.
            if (newState == Level.State.Unloading)
            {
                WwiseBanksEventsTracker.PlayEndEvents();
                return;
            }

            // start after all bank events loaded
            if (prevState == Level.State.Loaded && newState == Level.State.Playing)
                level.WaitFor(InitBanksOnStartPlaying(), 3000);
        }

        public void Reinit()
        {
            WwiseBanksEventsTracker.PlayStartEvents();
        }

        /// <summary>
        /// The start events wait until InitGameStateSounds has finished running as a sub-routine.
        /// </summary>
        private IEnumerator<NextUpdate> InitBanksOnStartPlaying()
        {
            yield return Timing.Current.Call(WwiseBanksEventsTracker.InitGameStateSounds());

            WwiseBanksEventsTracker.PlayStartEvents();
        }

        private void PlayEvent(AudioEventData eventData, BaseEventContext context)
        {
            // The emitter falls back from the sender's transform to this manager's own transform,
            // and a world context overrides both with its target.
            var emitter = context.SenderTransform ? context.SenderTransform : transform;
            if (context is IWorldEventContext worldEventContext)
                emitter = worldEventContext.TargetTransform;

            // Parameters are set on the emitter before the event is posted, so they are already in
            // place when it starts.
            if (eventData.AudioParamSetter != null)
                eventData.AudioParamSetter.HandleAudioEvent(emitter.gameObject, context);

            if (eventData.RandomParameter.IsValid())
            {
                // A fresh System.Random supplies a value between 0 and 1 on each play.
                var paramValue = Global.Range(new System.Random(), 0f, 1f);
                eventData.RandomParameter.SetValue(emitter.gameObject, paramValue);
            }

            if (eventData.Event.IsValid())
            {
                // A spatial audio emitter is added once; later plays find it and skip this step.
                if (emitter.GetComponent<AkSpatialAudioEmitter>() == null)
                    emitter.gameObject.AddComponent<AkSpatialAudioEmitter>();

                // An event whose required bank is not yet loaded is silently dropped rather than
                // queued.
                if (!eventData.RequiredBank.IsValid() || WwiseBanksEventsTracker.IsBankLoaded(eventData.RequiredBank))
                    eventData.Event.Post(emitter.gameObject);
            }
        }

        private void OnPlayEvent(BaseEventData eventData, BaseEventContext context)
        {
            PlayEvent((AudioEventData) eventData, context);
        }

        /// <summary>
        /// Must be called explicitly; without it no handler is registered and _mixers stays empty,
        /// so every volume call would throw.
        /// </summary>
        public void Init()
        {
            GetComponent<EventusManager>().RegisterHandler(typeof(AudioEventData), OnPlayEvent);

            // Banks are registered only when this object is active at the time of the call.
            if (gameObject.activeSelf)
            {
                foreach (var bank in AlwaysLoadedSoundBanks)
                {
                    if (bank.IsValid())
                        WwiseBanksEventsTracker.RegisterBankForLoad(bank, gameObject);
                }
            }

            _mixers[MixerKey.Master] = new SoundVolume("Master", MasterVolumeRTPC);
            _mixers[MixerKey.Music] = new SoundVolume("Music", MusicVolumeRTPC);
            _mixers[MixerKey.SFX] = new SoundVolume("Effects", SFXVolumeRTPC);
            _mixers[MixerKey.Voices] = new SoundVolume("Voices", VoicesVolumeRTPC);
            _mixers[MixerKey.Environment] = new SoundVolume("Ambience", EnvironmentVolumeRTPC);
            _mixers[MixerKey.UI] = new SoundVolume("UI", UIVolumeRTPC);

            // Subscribing and also checking InitialOptionsLoaded applies stored levels whether
            // options load before or after Init.
            OptionsComponent.OnOptionsLoaded += InitAudioLevels;
            if (OptionsComponent.InitialOptionsLoaded)
                InitAudioLevels();
        }

        public void InitAudioLevels()
        {
            //There is a setting for each audio mixer
            foreach (MixerKey key in Enum.GetValues(typeof(MixerKey)))
            {
                string settingName = _mixers[key].SettingName;
                string optionName = GetMixerVolumeVariableName(settingName);

                // Missing options default to 1.0, so a mixer with no stored value plays at full
                // volume.
                float userval = OptionsComponent.Options.Get(optionName, 1.0f);
                _mixers[key].Volume = userval;
                _mixers[key].WwiseSetting.SetGlobalValue(userval);
            }
        }

        public float GetAudioLevel(MixerKey mixer)
        {
            return _mixers[mixer].Volume;
        }

        /// <summary>
        /// This changes the live level only; the value persists only after SaveAudioLevels.
        /// </summary>
        public void SetAudioLevel(MixerKey mixer, float val)
        {
            _mixers[mixer].Volume = val;
            _mixers[mixer].WwiseSetting.SetGlobalValue(val);
        }

        public bool SetAudioLevel(string mixerName, float val)
        {
            // The match ignores case, so "effects" finds the "Effects" mixer. With no match,
            // FirstOrDefault returns a default pair whose Value is null.
            var mixerEntry = _mixers.FirstOrDefault(p => p.Value.SettingName.Equals(mixerName, StringComparison.OrdinalIgnoreCase));
            if (mixerEntry.Value == null || string.IsNullOrEmpty(mixerEntry.Value.SettingName))
                return false;

            SetAudioLevel(mixerEntry.Key, val);
            return true;
        }

        public float GetAudioLevel(string mixerName)
        {
            var mixerEntry = _mixers.FirstOrDefault(p => p.Value.SettingName.Equals(mixerName, StringComparison.OrdinalIgnoreCase));
            if (mixerEntry.Value == null || string.IsNullOrEmpty(mixerEntry.Value.SettingName))
                return -1f;

            return GetAudioLevel(mixerEntry.Key);
        }

        public void SetLastMasterVolumeSettingValue(float val)
        {
            OptionsComponent.Options.Set("LastMasterVolumeSettingValue", val);
        }

        public float GetLastMasterVolumeSettingValue()
        {
            return OptionsComponent.Options.Get("LastMasterVolumeSettingValue", 1.0f);
        }

        public void SaveAudioLevels()
        {
            foreach (MixerKey key in Enum.GetValues(typeof(MixerKey)))
            {
                string settingName = _mixers[key].SettingName;
                string optionName = GetMixerVolumeVariableName(settingName);
                OptionsComponent.Options.Set(optionName, _mixers[key].Volume);
            }
        }

        private string GetMixerVolumeVariableName(string mixer)
        {
            // For example, "Music" gives "MusicUserVolume".
            return mixer + "UserVolume";
        }

        void LateUpdate()
        {
            // Ticks the bank tracker once per frame, after every Update call.
            WwiseBanksEventsTracker.Update();
        }

        void OnDestroy()
        {
            GetComponent<EventusManager>()?.UnregisterHandler(typeof(AudioEventData), OnPlayEvent);
        }

        [ConsoleCommand(Command = "setvolume", Description = "(mixer: Master/Music/Ambience/Effects/UI) (volume from 0 to 1) - sets the volume of the specified mixer")]
        public static void SetVolumeCommand(IConsole console, string mixer, float volume)
        {
            // The lookup goes through the game object rather than an instance, because console
            // commands are static.
            var audioManager = GameUtl.Game().GetComponent<AudioManager>();
            if (audioManager == null)
            {
                console.WriteLine("Could not find audio manager!");
                return;
            }

            //if setting new audio level fails we need to be informed
            var success = audioManager.SetAudioLevel(mixer, volume);
            if(!success)
                console.WriteLine("Could not find mixer with this name!");
        }

        [ConsoleCommand(Command = "toggle_volume", Description = "(mixer: Master/Music/Ambience/Effects/UI) - switches mixer volume between 0 and 1")]
        public static void ToggleVolumeCommand(IConsole console, string mixer)
        {
            var audioManager = GameUtl.Game().GetComponent<AudioManager>();
            if (audioManager == null)
            {
                console.WriteLine("Could not find audio manager!");
                return;
            }

            var volume = audioManager.GetAudioLevel(mixer);
            if (volume < 0)
            {
                console.WriteLine("Could not find mixer with this name!");
                return;
            }

            // Levels under 0.1 count as muted: 0.05 becomes 1, while 0.5 becomes 0.
            volume = volume < 0.1 ? 1f : 0f;

            //set new mixer value
            SetVolumeCommand(console, mixer, volume);
        }

        public void WriteDebugInfo(TextWriter writer, string prefix)
        {
            writer.WriteLine(prefix + "[Audio Settings]");
            //There is a setting for each audio mixer
            foreach (MixerKey key in Enum.GetValues(typeof(MixerKey)))
            {
                string settingName = _mixers[key].SettingName;
                string optionName = GetMixerVolumeVariableName(settingName);

                // Reads the saved option rather than the live Volume, so changes not yet saved are
                // not reflected here.
                float userval = OptionsComponent.Options.Get(optionName, 1.0f);

                string volume = userval.ToString();

                writer.WriteLine(prefix + " " + optionName + ": " + volume);
            }
        }
    }
}
