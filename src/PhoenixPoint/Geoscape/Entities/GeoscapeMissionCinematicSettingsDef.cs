/*
 * Picks the intro video for a mission from the aircraft that starts it and the local time.
 * GetMissionCinematic finds the Cinematics entry whose vehicle def matches the starting vehicle's.
 * IsMissionNightTime then checks the time against NightTimeStart and NightTimeEnd through
 * CommonHelpers.Between to choose the night or day cutscene.
 */
using System.Linq;
using Base.Defs;
using Base.UI.VideoPlayback;
using Base.Utils;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    [CreateAssetMenu(fileName = "GeoscapeMissionCinematicSettingsDef", menuName = "Defs/Phoenix/GeoscapeMissionCinematicSettingsDef")]
    public class GeoscapeMissionCinematicSettingsDef : BaseDef
    {
        [System.Serializable]
        public class Setting
        {
            public GeoVehicleDef AircraftComponentSetDef;
            public VideoPlaybackSourceDef DayIntroCutscene;
            public VideoPlaybackSourceDef NightIntroCutscene;
        }
        public UnityDateTime NightTimeStart;
        public UnityDateTime NightTimeEnd;
        public Setting[] Cinematics;

        public VideoPlaybackSourceDef GetMissionCinematic(UnityDateTime localTime, GeoVehicle startingVehicle)
        {
            // Only the first matching entry counts, so later entries for the same aircraft are
            // ignored.
            Setting setting = Cinematics.Where(c => c.AircraftComponentSetDef == startingVehicle.VehicleDef).FirstOrDefault();
            if (setting == null)
            {
                // An aircraft with no entry gets no cinematic, and callers receive null.
                return null;
            }

            if (!IsMissionNightTime((System.DateTime)localTime))
            {
                return setting.DayIntroCutscene;
            }

            return setting.NightIntroCutscene;
        }

        private bool IsMissionNightTime(System.DateTime localTime)
        {
            return CommonHelpers.Between(localTime, NightTimeStart.dateTime, NightTimeEnd.dateTime);
        }
    }
}
