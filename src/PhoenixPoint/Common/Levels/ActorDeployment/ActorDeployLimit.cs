using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Entities;
using System;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.ActorDeployment
{
    /// <summary>
    /// Used by <see cref="DeploymentData"/> to specify how many are allowed to
    /// be in the deployment.
    /// </summary>
    [Serializable]
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class ActorDeployLimit
    {
        /// <summary>
        /// Tags that any actor must have in order for the limit to take effect.
        /// </summary>
        public ClassTagDef ActorTag;

        /// <summary>
        /// Stores how many actors are allowed to be spawned.
        /// </summary>
        public RangeDataInt ActorLimit;

        /// <summary>
        /// Runtime counter, not set by designers; compared against ActorLimit to gate spawning.
        /// </summary>
        [HideInInspector]
        public int SpawnedCount;

        /// <summary>
        /// Is the maximum amount of actors not yet spawned?
        /// </summary>
        public bool AllowsSpawning => ActorLimit.Max > SpawnedCount;

        /// <summary>
        /// Has the minimum amount of actors been spawned?
        /// </summary>
        public bool HasMinSpawnReached => ActorLimit.Min <= SpawnedCount;

        /// <summary>
        /// Shallow copy, so each clone starts from the source's SpawnedCount and then counts on its
        /// own.
        /// </summary>
        public ActorDeployLimit Clone() => (ActorDeployLimit) this.MemberwiseClone();

        public bool IsApplicableToActor(ActorDeployData deployData)
        {
            // An ActorTag equal to the shared all-classes tag matches every actor, even one
            // without tags or a component set.
            GameTagDef general = CommonHelpers.GetSharedGameTags().AllClassesItemDef;
            //if this is general, shortcut out of here and allow
            if (ActorTag == general)
                return true;
            // Requires InitializeInstanceData to have run; a null ComponentSetDef throws here.
            TacticalActorDef tacticalActorDef = deployData.ComponentSetDef.GetComponentDef<TacticalActorDef>();
            var actorTagsList = tacticalActorDef?.GameTags;
            if (actorTagsList == null || actorTagsList.Count == 0)
                return false; //this actor has no tags, and our tag is not general, so we say no

            // Exact membership test on the actor's own tag list.
            return actorTagsList.Contains(ActorTag); //we have a class, or subclass of our class, in valid types collection
        }
    }
}
