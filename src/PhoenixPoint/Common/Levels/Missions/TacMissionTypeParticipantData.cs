/*
 * Serializable per-participant entry naming a participant kind and the deployment limits for its
 * actors, found by kind in TacMissionTypeDef.
 */
using System.Collections.Generic;
using PhoenixPoint.Common.Levels.ActorDeployment;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
    [System.Serializable]
    public class TacMissionTypeParticipantData
    {
        public TacMissionParticipant ParticipantKind;

        [Tooltip("Limits for actor deployment")]
        public List<ActorDeployLimit> ActorDpeloyLimit;
    }
}
