/*
 * Asset definition that adds the two reinforcement settings read by TacticalActorYuggoth at turn
 * start: how many deployment points to take off the used total, and how many turns apart that
 * happens.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    [CreateAssetMenu(fileName = "TacticalActorYuggothDef", menuName = "Defs/Entities/TacticalActorYuggoth")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalActorDef))]
    public class TacticalActorYuggothDef : TacticalActorDef
    {
        [Header("Yuggoth")]
        [Tooltip("Reinforcement points added each turn.")]

        public int ReinforcementsPointsPerTurn = 100;
        [Tooltip("How many turns until next reinforcement.")]
        public int ReinforcementsTurnFrequency = 1;
    }
}
