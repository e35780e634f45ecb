/*
 * Leaves spawning to the level's mission. TryDeploy never spawns, and the condition is finished
 * when the mission says this zone is finished. The condition adds an actor filter on deployment
 * tags and a turn window, both taken from MissionDeployConditionData, which callers query through
 * IncludesActor, ExcludesActor and IsActiveOnTurn.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Levels.Missions;
using PhoenixPoint.Tactical.Levels;
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.ActorDeployment
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, Embedded = true)]
    [Serializable]
    public class MissionDeployConditionData
    {
        public ActorDeploymentTagDef ActorTagDef;

        /// <summary>
        /// Turns the tag rule from "only actors with this tag" into "no actors with this tag".
        /// </summary>
        public bool ExcludeActor = false;

        public int ActivateOnTurn = 0;

        /// <summary>
        /// Inclusive upper bound. The default int.MaxValue keeps the condition active from
        /// ActivateOnTurn on.
        /// </summary>
        public int DeactivateAfterTurn = int.MaxValue;
    }

    [SerializeType]
    public class MissionDeployCondition : DeployCondition
    {
        public TacMission TacMission
        {
            get
            {
                return this.DeployZone.TacticalLevel.TacMission;
            }
        }

        [SerializeMember]
        public MissionDeployConditionData MissionData;

        public int ActivateOnTurn
        {
            get
            {
                return this.MissionData.ActivateOnTurn;
            }
        }

        public int DeactivateAfterTurn
        {
            get
            {
                return this.MissionData.DeactivateAfterTurn;
            }
        }

        public override bool TryDeploy()
        {
            return false;
        }

        public override bool HasFinishedDeploying()
        {
            return TacMission.HasFinishedDeploying(DeployZone);
        }

        public bool IncludesActor(IEnumerable<ActorDeploymentTagDef> actorTags)
        {
            // An excluding condition never includes anything. Otherwise, AnyMissionActorTag
            // matches every actor whatever tags it has, and any other tag must appear in
            // actorTags.
            return !MissionData.ExcludeActor && (MissionData.ActorTagDef == SharedData.SharedGameTags.AnyMissionActorTag || actorTags.Contains(MissionData.ActorTagDef));
        }

        public bool ExcludesActor(IEnumerable<ActorDeploymentTagDef> actorTags)
        {
            // Here AnyMissionActorTag gets no special case, so it excludes only actors that
            // literally carry it.
            return MissionData.ExcludeActor && actorTags.Contains(this.MissionData.ActorTagDef);
        }

        public bool IsActiveOnTurn(int turn)
        {
            // Both ends count. With ActivateOnTurn 2 and DeactivateAfterTurn 4, turns 2, 3 and 4
            // are active; with the defaults 0 and int.MaxValue, every turn from 0 is active.
            return ActivateOnTurn <= turn && turn <= DeactivateAfterTurn;
        }
    }
}
