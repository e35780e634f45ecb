/*
 * Design-time asset that holds the tactical level's settings: factions, mission defaults, spawn
 * effects, waypoint parcel exclusions, and camera and vision options. The faction lists are
 * combined lazily into one cached array, and faction lookups search that array.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
    [CreateAssetMenu(fileName = "TacticalLevelControllerDef", menuName = "Defs/Levels/TacticalLevelController")]
    public class TacticalLevelControllerDef : BaseDef
    {
        public TacticalFactionDef EnvironmentFaction;

        public TacticalFactionDef WildBeastFaction;

        [Header("Factions")]
        public TacticalFactionDef[] PlayingFactions;

        public TacMissionParticipant[] ParticipantsTurnOrder;

        /// <summary>
        /// Not saved with the asset. It is built on the first GetAllFactions call and then reused,
        /// so later edits to PlayingFactions are not reflected.
        /// </summary>
        [System.NonSerialized]
        private TacticalFactionDef[] _allFactions;

        [Header("Missions")]
        public TacMissionDef DefaultMissionDef;

        public EffectDef MissionInitialOnSpawnEffect;

        public EffectDef MissionReinforcementOnSpawnEffect;

        public TacMissionTypeDef[] FinalMissionTypeDefs;

        [Header("AI")]
        public string[] ParcelsExcludedFromWaypoints;

        public bool FocusCameraToSpottedActors = false;

        public bool ShowActorSpottedNotificationOnTarget = false;

        /// <summary>
        /// Yields the environment faction and then the wild beast faction, whether or not either
        /// field is null.
        /// </summary>
        public IEnumerable<TacticalFactionDef> GetAlwaysPresentFactions()
        {
            yield return this.EnvironmentFaction;
            yield return this.WildBeastFaction;
            yield break;
        }

        public IEnumerable<TacticalFactionDef> GetAllFactions()
        {
            if (this._allFactions == null)
            {
                // Playing factions come first, then environment, then wild beast. For example,
                // three playing factions give a five-entry array.
                this._allFactions = PlayingFactions.Concat(GetAlwaysPresentFactions()).ToArray<TacticalFactionDef>();
            }
            return this._allFactions;
        }

        public TacticalFactionDef GetTacticalFaction(PPFactionDef factionDef)
        {
            // First throws InvalidOperationException when no faction matches. When several entries
            // share a FactionDef, the earliest one in the GetAllFactions order is returned.
            return GetAllFactions().First((TacticalFactionDef tf) => tf.FactionDef == factionDef);
        }

        /// <summary>
        /// The self notification defaults on, while the on-target notification declared above
        /// defaults off.
        /// </summary>
        [Header("Vision")]
        public float StopIfActorSpottedBelowThisRange = 15f;

        public bool ShowActorSpottedNotificationOnSelf = true;
    }
}
