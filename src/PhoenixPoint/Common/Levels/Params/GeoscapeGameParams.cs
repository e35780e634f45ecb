/*
 * Params for starting a geoscape game: difficulty, tutorial, ironman and intro flags, and enabled
 * DLC entitlements. It also holds the last tactical result, which is marked NonSerialized. Clone
 * copies the settings into a new instance that has its own DLC array.
 */
using System;
using Base;
using Base.Levels;
using Base.Platforms;
using Base.Serialization;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Params
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    [Serializable]
    public class GeoscapeGameParams : ILevelParams
    {
        [NonSerialized]
        public TacticalGameResult LastTacticalGameResult;
        public GameDifficultyLevelDef Difficulty;
        public bool TutorialEnabled;
        public bool IsIronmanMode;
        public bool PlayIntroCinematic;
        public EntitlementDef[] EnabledDlc;

        public GeoscapeGameParams Clone()
        {
            // LastTacticalGameResult is not copied, so the clone starts with it null.
            GeoscapeGameParams result = new GeoscapeGameParams()
            {
                Difficulty = this.Difficulty,
                TutorialEnabled = this.TutorialEnabled,
                IsIronmanMode = this.IsIronmanMode,
                PlayIntroCinematic = this.PlayIntroCinematic,
            };

            // EnabledDlc must not be null here, since reading Length throws. Array.Copy is
            // shallow: the clone gets a separate array that shares the same EntitlementDef
            // references.
            result.EnabledDlc = new EntitlementDef[this.EnabledDlc.Length];
            Array.Copy(this.EnabledDlc, result.EnabledDlc, this.EnabledDlc.Length);
            return result;
        }
    }
}
