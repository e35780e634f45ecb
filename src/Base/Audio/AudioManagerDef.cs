/*
 * Asset that supplies AudioManager with one Wwise RTPC per volume mixer and the banks it registers
 * for loading during Init.
 */
using AK.Wwise;
using Base.Defs;
using System.Collections.Generic;
using UnityEngine;


namespace Base.Audio
{
    [Defs.DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "AudioManagerDef", menuName = "Defs/Audio/AudioManagerDef")]
    public class AudioManagerDef : BaseDef
    {
        public RTPC MasterVolumeRTPC;
        public RTPC MusicVolumeRTPC;
        public RTPC SFXVolumeRTPC;
        public RTPC VoicesVolumeRTPC;
        public RTPC EnvironmentVolumeRTPC;
        public RTPC UIVolumeRTPC;
        /// <summary>
        /// Banks that are not valid are skipped when AudioManager registers them.
        /// </summary>
        public List<Bank> AlwaysLoadedSoundBanks;
    }
}
