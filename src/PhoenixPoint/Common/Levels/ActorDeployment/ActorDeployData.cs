/*
 * Describes one deployable actor: where it comes from (a TacActorDef or a raw TacActorData), its
 * deployment tags, its spawn weight and flags, and its cost. InitializeInstanceData turns that
 * source into a generated ComponentSetDef and ActorInstanceData, which callers then read. GetName
 * uses whichever of these sources is available.
 */
using Base.Core;
using Base.Entities;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.ActorDeployment
{
    [Serializable]
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public sealed class ActorDeployData
    {
        /// <summary>
        /// Leaves every source null, so InitializeInstanceData does nothing until InstanceDef or
        /// ActorInstance is assigned.
        /// </summary>
        public ActorDeployData()
        {
        }

        public ActorDeployData(TacActorDef instanceDef) => InstanceDef = instanceDef;
        public ActorDeployData(TacActorData actorInstance) => ActorInstance = actorInstance;

        public TacActorDef InstanceDef;

        /// <summary>
        /// Data stored under the old name "InstanceData" still loads into this field.
        /// </summary>
        [SerializeMember(PreviousNames = new[] {"InstanceData"})]
        public ActorInstanceData ______InstanceData;

        public ActorInstanceData InstanceData => ______InstanceData;
        public ComponentSetDef ComponentSetDef { get; private set; }
        public List<ActorDeploymentTagDef> ActorTags  = new List<ActorDeploymentTagDef>();
        /// <summary>
        /// Yields the actor's own tags first, then the definition's default tags; duplicates are
        /// kept.
        /// </summary>
        public IEnumerable<ActorDeploymentTagDef> DeploymentTags =>
            InstanceDef == null || InstanceDef.DefaultDeploymentTags == null
                ? ActorTags
                : ActorTags.Concat(InstanceDef.DefaultDeploymentTags);

        public float ChanceWeight = 1;
        public bool CanFailToSpawn = false;
        public bool CanBeInitialDeployment = true;
        public bool CanBeReinforcement = true;
        public bool Unique = false;
        public bool DeployWithPriority = false;
        public float DeployCost = 10;

        [HideInInspector]
        public TacActorData ActorInstance;

        public ActorDeployData Clone()
        {
            // A shallow copy, so the clone shares the same ActorTags list; adding a tag to one
            // changes both.
            return (ActorDeployData) this.MemberwiseClone();
        }

        public void InitializeInstanceData()
        {
            // Skips the work only when both generated values exist.
            if (InstanceData != null && ComponentSetDef != null)
                return;

            if (InstanceDef)
            {
                // A definition always replaces any ActorInstance passed to the constructor.
                ActorInstance = InstanceDef.InstanceData;
            }

            if (ActorInstance != null)
            {
                if (ActorInstance.ComponentSetTemplate == null)
                {
                    // This only logs; the check below then skips generation, leaving both
                    // generated values null.
                    Debug.LogError("DeploymentData with ActorTags '"
                        + string.Join(",", DeploymentTags ?? Enumerable.Empty<ActorDeploymentTagDef>())
                        + "' is missing ComponentSetDef!");
                }

                // Handle empty deploymentdata
                if (ActorInstance.ComponentSetTemplate)
                {
                    // Both values are set together, so the next call returns at the early check.
                    ComponentSetDef = ActorInstance.GenerateInstanceComponentSetDef();
                    ______InstanceData = ActorInstance.GenerateInstanceData();
                }
            }
        }

        /// <inheritdoc />
        public override string ToString() => "ActorDeployData: " + GetName();

        public string GetName()
        {
            // Prefers the generated set's name, then the definition's, then the template's, and
            // gives an empty string if none exists.
            return (ComponentSetDef
                ? ComponentSetDef.name
                : InstanceDef
                    ? InstanceDef.name
                    : ActorInstance?.ComponentSetTemplate?.name) ?? string.Empty;
        }
    }
}
