/*
 * Holds flags that choose which targets apply. GetFactionRelation merges the enemy, neutral and
 * friendly flags into one FactionRelation value; TargetSelf is not part of it.
 */
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
    [System.Serializable]
    public class TargetData
    {
        [Header("Target Filter")]
        public bool TargetSelf;
        public bool TargetFriendlies;
        public bool TargetNeutrals;
        public bool TargetEnemies;

        public FactionRelation GetFactionRelation()
        {
            // Starts empty. For example, enemies plus neutrals give Enemy|Neutral, and no flags
            // give 0.
            var relation = (FactionRelation)0;
            if (TargetEnemies)
            {
                relation |= FactionRelation.Enemy;
            }

            if (TargetNeutrals)
            {
                relation |= FactionRelation.Neutral;
            }

            if (TargetFriendlies)
            {
                relation |= FactionRelation.Friend;
            }

            return relation;
        }
    }
}
