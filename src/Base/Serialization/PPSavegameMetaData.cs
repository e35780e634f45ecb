/*
 * Describes one savegame for listing and loading: the game it belongs to, in-game time, location,
 * user-chosen name, screenshot data, save kind, difficulty, tactical dependency and enabled DLC.
 * Every listed field is serialized, and the class is marked non-embedded. The public constructor
 * passes name and version to the base and copies the rest.
 */
using System;
using Base.Platforms;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace Base.Serialization
{
    [SerializeType(Embedded = false)]
    public class PPSavegameMetaData : SavegameMetaData
    {
        [SerializeMember] public PPGameId GameId;
        [SerializeMember] public UnityDateTime IngameTime;
        [SerializeMember] public string LocationName;
        [SerializeMember] public string UserSetName;
        [SerializeMember] public string ScreenshotStringData;
        [SerializeMember] public SaveType SaveType;

        [SerializeMember] public GameDifficultyLevelDef DifficultyDef;
        [SerializeMember] public TacticalSaveDependency TacticalSaveDependency;

        [SerializeMember] public EntitlementDef[] EnabledDlc;

        /// <summary>
        /// Parameterless constructor left for the serializer.
        /// </summary>
        protected PPSavegameMetaData() {}
        public PPSavegameMetaData(string name, int version, PPGameId gameId,
            string userSetName, DateTime ingameTime, string locationName, string screenshotData, SaveType saveType, TacticalSaveDependency dependency, GameDifficultyLevelDef difficultyDef, EntitlementDef[] enabledDlc) : base(name, version)
        {
            GameId = gameId;
            UserSetName = userSetName;
            // Converted to the serializable UnityDateTime, since the field cannot hold a
            // System.DateTime.
            IngameTime = (UnityDateTime)ingameTime;
            LocationName = locationName;
            ScreenshotStringData = screenshotData;
            SaveType = saveType;
            TacticalSaveDependency = dependency;
            DifficultyDef = difficultyDef;
            EnabledDlc = enabledDlc;
        }

        /// <summary>
        /// Current-geoscape and current-restart saves are not offered for loading; every other
        /// SaveType is.
        /// </summary>
        public bool IsLoadable()
        {
            return SaveType != SaveType.CurrentGeoscape && SaveType != SaveType.CurrentRestart;
        }
    }
}
