/*
 * Spawns one configured actor once, on a chosen turn, with a percentage chance. Each TryDeploy
 * call counts as one turn. The count starts at -1, so the first call makes it 0, and the actor is
 * tried only when the count equals TurnNumber. When that turn comes, the condition is marked
 * deployed before the chance roll. A failed roll, a missing actor def or a failed spawn therefore
 * still ends the condition for good.
 */
using System;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Common.Levels.ActorDeployment;
using Base;
using UnityEngine;
using PhoenixPoint.Tactical.Levels;

namespace PhoenixPoint.Tactical.Levels.ActorDeployment
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, Embedded = true)]
    [Serializable]
    public class FixedDeployConditionData
    {
        public TacActorDef TacActorDef;

        [Range(0f, 100f)]
        public float SpawnChancePerc = 100f;

        public int TurnNumber;

        public bool CanFailToSpawn;

        /// <summary>
        /// Not written to saves, so after a load this holds whatever the scene provides.
        /// </summary>
        [SerializeMember(SerializeMode = SerializeMode.DoNotSerialize)]
        public Transform ForceSpawnAt;
    }

    [SerializeType]
    public class FixedDeployCondition : DeployCondition
    {
        [SerializeMember]
        public FixedDeployConditionData FixedData;

        [SerializeMember]
        private bool _deployed = false;

        public override bool TryDeploy()
        {
            // Counts calls, so TurnNumber only lines up if TryDeploy runs once per turn. With
            // TurnNumber 2, the count goes -1→0→1→2 and the third call triggers.
            _turnsPassed++;

            if (_deployed || FixedData.TurnNumber != _turnsPassed)
                return false;

            // Set before the roll and the def check, so this turn is the only attempt whatever
            // happens next.
            _deployed = true;

            if (Global.Range(SharedData.Random, 0f, 100f) > FixedData.SpawnChancePerc)
                return false;

            ActorDeployData data = null;
            if (FixedData.TacActorDef != null)
            {
                data = new ActorDeployData(FixedData.TacActorDef);
                data.InitializeInstanceData();
            }
            else
                return false;

            // True only if the zone returns a spawned actor. With canFail set, a spawn that finds
            // no place returns false instead of forcing one.
            return DeployZone.SpawnActor(data.ComponentSetDef,
                data.InstanceData,
                data.DeploymentTags,
                FixedData.ForceSpawnAt,
                canFail: FixedData.CanFailToSpawn,
                requester: "fixed deploy condition for faction " + this.DeployZone.TacticalFaction.TacticalFactionDef.name) != null;
        }

        public override bool HasFinishedDeploying()
        {
            return _deployed;
        }

        /// <summary>
        /// Starts at -1 and is saved, so a loaded game continues the same count.
        /// </summary>
        [SerializeMember]
        int _turnsPassed = -1;
    }
}
