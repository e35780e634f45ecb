/*
 * Names the mission type an event outcome starts and the event IDs for winning or losing it.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.Levels.Missions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Events
{
    [Serializable]
    public class OutcomeStartMission
    {
        public CustomMissionTypeDef MissionTypeDef;

        public string WonEventID;

        public string LostEventID;
    }
}
