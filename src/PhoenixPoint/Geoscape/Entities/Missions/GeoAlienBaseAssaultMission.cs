/*
 * Runs an hourly, auto-resolved battle between an attacking faction and whoever owns an alien base
 * site, with no tactical level. The public constructor sets both force sizes. OnStartMissionUpdate
 * marks the mission in progress and schedules the first tick. Each OnUpdateMission tick goes
 * through UpdateGeoscapeMissionState to SimulateBattle, which trades simultaneous losses until one
 * side reaches zero. Then the site is destroyed if the attackers won, and the mission end is
 * triggered. The status and the two deployment counts are the shared state and are marked for
 * serialization.
 */
using System;
using System.Runtime.CompilerServices;
using Base.Core;
using Base.Serialization.General;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewStates;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.Entities.Missions
{
    [SerializeType]
    public class GeoAlienBaseAssaultMission : GeoUpdateableMission
    {
        /// <summary>
        /// Both the first tick and each later one are scheduled this far apart, so one round of
        /// losses is traded per in-game hour.
        /// </summary>
        private static readonly TimeUnit UpdateInterval = TimeUnit.FromMinutes(60f);

        [SerializeMember]
        private int _attackerDeployment;

        [SerializeMember]
        private int _defenderDeployment;

        [SerializeMember]
        private GeoscapeMissionStatus _status;

        /// <summary>
        /// Attackers' share of the combined force, e.g. 30 attackers and 10 defenders give 30/40 =
        /// 0.75.
        /// </summary>
        public override float MissionProgress => (float)AttackerDeployment / (AttackerDeployment + DefenderDeployment);

        /// <summary>
        /// The mission cannot be launched as a playable level; PrepareTacticalGame throws if it is
        /// reached anyway.
        /// </summary>
        public override bool IsRunnable => false;

        public GeoAlienBase AlienBase => Site.GetComponent<GeoAlienBase>();

        public AlienBaseMissionTypeDef MissionTypeDef => (AlienBaseMissionTypeDef)MissionDef;

        public GeoscapeMissionStatus Status
        {
            get => _status;
            private set => _status = value;
        }

        public int AttackerDeployment => _attackerDeployment;

        public int DefenderDeployment => _defenderDeployment;

        /// <summary>
        /// The attacker count is taken as given, while the defender count comes from
        /// CalculateDeployment, so both exist before the first tick.
        /// </summary>
        public GeoAlienBaseAssaultMission(AlienBaseMissionTypeDef missionTypeDef, GeoSite site, GeoFaction attackerFaction, int attackerDeployment)
            : base(missionTypeDef, site, attackerFaction.Def.PPFactionDef, null)
        {
            _attackerDeployment = attackerDeployment;
            _defenderDeployment = CalculateDeployment();
        }

        private GeoAlienBaseAssaultMission(AlienBaseMissionTypeDef missionDef, GeoSite site, PPFactionDef attacker)
            : base(missionDef, site, attacker, null)
        {
        }

        /// <summary>
        /// Builds a bare instance through the private constructor with null definition, site and
        /// attacker, skipping the deployment calculation; serObj is not read here.
        /// </summary>
        [SerializeCustomCreate]
        public static GeoAlienBaseAssaultMission DeserializeCustomCreate(SerializedObjectData serObj)
        {
            AlienBaseMissionTypeDef missionDef = null;
            GeoSite site = null;
            PPFactionDef attacker = null;
            return new GeoAlienBaseAssaultMission(missionDef, site, attacker);
        }

        /// <summary>
        /// The defender is whoever owns the site when this is called, not a faction stored by the
        /// mission.
        /// </summary>
        public override GeoFaction GetEnemyFaction()
        {
            return Site.Owner;
        }

        protected override void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward)
        {
        }

        /// <summary>
        /// Only a still-running mission becomes Terminated, so a recorded win for either side is
        /// kept.
        /// </summary>
        protected override void OnEndMissionUpdate()
        {
            if (Status == GeoscapeMissionStatus.InProgress)
            {
                Status = GeoscapeMissionStatus.Terminated;
            }
        }

        protected override NextUpdate OnStartMissionUpdate()
        {
            Status = GeoscapeMissionStatus.InProgress;
            return NextUpdate.After(UpdateInterval);
        }

        /// <summary>
        /// Returning Never once the battle has ended stops further ticks.
        /// </summary>
        protected override NextUpdate OnUpdateMission(Timing timing)
        {
            if (UpdateGeoscapeMissionState())
            {
                return NextUpdate.Never;
            }
            return NextUpdate.After(UpdateInterval);
        }

        /// <summary>
        /// Returns true when the battle is over. Any status other than InProgress, such as
        /// Terminated, counts as over and trades no losses.
        /// </summary>
        private bool SimulateBattle()
        {
            if (Status != GeoscapeMissionStatus.InProgress)
            {
                return true;
            }

            // A side already at zero deals no damage, and the checks below settle the result.
            if (DefenderDeployment > 0 && AttackerDeployment > 0)
            {
                int totalDeployment = AttackerDeployment + DefenderDeployment;
                // With 30 attackers and 10 defenders, attackers deal 900/40 = 22.5 times the
                // scale, and defenders deal 100/40 = 2.5 times the scale. Both values come from
                // the pre-loss counts, so losses are simultaneous.
                float attackerDamage = (float)AttackerDeployment * AttackerDeployment / totalDeployment * MissionTypeDef.DeploymentDamageScale;
                float defenderDamage = (float)DefenderDeployment * DefenderDeployment / totalDeployment * MissionTypeDef.DeploymentDamageScale;
                if (attackerDamage > 0f)
                {
                    // Losses are rounded up to whole units, so any damage costs at least one, and
                    // capped at the remaining force, so deployment never goes negative and the
                    // zero checks below can match.
                    int defenderLosses = Math.Min(Mathf.CeilToInt(attackerDamage),
                        DefenderDeployment);
                    _defenderDeployment -= defenderLosses;
                }

                if (defenderDamage > 0f)
                {
                    int attackerLosses = Math.Min(Mathf.CeilToInt(defenderDamage),
                        AttackerDeployment);
                    _attackerDeployment -= attackerLosses;
                }
            }

            // Defenders are checked first, so if both sides fall in the same round the attackers
            // win. With a positive scale, 1 against 1 gives each side 0.5 times the scale in
            // damage, rounded up to one loss each, so both reach zero.
            if (DefenderDeployment == 0)
            {
                Status = GeoscapeMissionStatus.AttackersWon;
            }
            else if (AttackerDeployment == 0)
            {
                Status = GeoscapeMissionStatus.DefendersWon;
            }

            return Status != GeoscapeMissionStatus.InProgress;
        }

        private bool UpdateGeoscapeMissionState()
        {
            bool battleEnded = SimulateBattle();
            if (battleEnded)
            {
                // Only an attacker win destroys the site. A defender win or a termination skips
                // that step but still reaches TriggerMissionEnd.
                if (Status != GeoscapeMissionStatus.DefendersWon)
                {
                    if (Status == GeoscapeMissionStatus.AttackersWon)
                    {
                        Site.DestroySite();
                        _ = Site.GeoLevel;
                    }
                }

                TriggerMissionEnd();
            }

            return battleEnded;
        }

        /// <summary>
        /// The battle is only ever resolved by the simulation above, so there is no tactical game
        /// to prepare.
        /// </summary>
        protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
        {
            throw new InvalidOperationException();
        }
    }
}
