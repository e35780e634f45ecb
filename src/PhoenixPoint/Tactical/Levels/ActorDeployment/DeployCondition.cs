/*
 * Abstract base for a rule that decides when actors spawn in one deploy zone. A condition reads
 * the zone's turn number and shared data through DeployZone, so that field must be set before
 * either property is read. Each subclass decides, on each call, whether to spawn in TryDeploy and
 * reports through HasFinishedDeploying when it is done.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels.Missions;
using UnityEngine;
using PhoenixPoint.Tactical.Levels;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using Base.UI;
using Base.UI.VideoPlayback;
using Base.Core;
using PhoenixPoint.Common.View.ViewControllers;
using Base.Input;

namespace PhoenixPoint.Tactical.Levels.ActorDeployment
{
    [SerializeType]
    public abstract class DeployCondition
    {
        [SerializeMember]
        public TacticalDeployZone DeployZone;

        public int TurnNumber
        {
            get
            {
                return this.DeployZone.TurnNumber;
            }
        }

        public SharedData SharedData
        {
            get
            {
                return this.DeployZone.SharedData;
            }
        }

        /// <summary>
        /// Returns true only when this call spawned an actor.
        /// </summary>
        public abstract bool TryDeploy();

        public abstract bool HasFinishedDeploying();
    }
}
