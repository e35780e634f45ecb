/*
 * Asset listing what a GamestateSound applies. Its banks are queued for loading, and its start
 * events, states and switches are used in Awake. Its stop events are registered for unload.
 */
using System.Collections.Generic;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Common.Levels
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "GamestateSoundDef", menuName = "Defs/Levels/GamestateSoundDef")]
    public class GamestateSoundDef : BaseDef
    {
        public List<AK.Wwise.Event> StartEvents;
        public List<AK.Wwise.State> StartStates;
        public List<AK.Wwise.Switch> StartSwitches;
        public List<AK.Wwise.Event> StopEvents;
        public List<AK.Wwise.Bank> GamestateSoundsBanks;
    }
}
