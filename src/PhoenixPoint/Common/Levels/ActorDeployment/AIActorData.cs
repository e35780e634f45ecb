using Base.Serialization.General;
using System;
using UnityEngine.Serialization;

namespace PhoenixPoint.Common.Levels.ActorDeployment
{
    /// <summary>
    /// Define AI parameters of objective deployment actors. These parameters 
    /// are only used to define which deployment actors will intially 
    /// come alive for time event driven alert behaviour.
    /// </summary>
    [Serializable]
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class AIActorData
    {
        public float AlertRadiusBonus = 0;
        [FormerlySerializedAs("ActivationRange")]
        public float InitialAlertRadius = 15;
        /// <summary>
        /// New actors default to just alerted but not yet alerted.
        /// </summary>
        public bool JustAlerted = true;
        public bool IsAlerted = false;
    }
}
