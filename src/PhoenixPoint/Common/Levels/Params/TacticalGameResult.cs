/*
 * Serialized result of a tactical mission, holding the local player's faction def and the mission
 * result. LocalPlayerFactionState picks that faction's state out of the result.
 */
using System.Linq;
using Base.Levels;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using Base.Serialization;
using Base.Serialization.General;

namespace PhoenixPoint.Common.Levels.Params
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class TacticalGameResult : ILevelParams
    {
        public PPFactionDef LocalPlayerFaction;
        public TacMissionResult Result;
        /// <summary>
        /// First throws InvalidOperationException when no faction result has a FactionDef matching
        /// LocalPlayerFaction.
        /// </summary>
        public TacFactionState LocalPlayerFactionState => this.Result.FactionResults.First(fr => fr.FactionDef == this.LocalPlayerFaction).State;
    }
}
