/*
 * Def for a structural target deployment; its ComponentSet is the template from which the
 * deployment spawns its target.
 */
using Base.Core;
using Base.Defs;
using Base.UI;
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.StructuralTargets
{
    [Serializable]
    [CreateAssetMenu(fileName = "StructuralTargetDeploymentDef", menuName = "Defs/Entities/StructuralTargetDeployment")]
    public class StructuralTargetDeploymentDef : TacticalActorBaseDef
    {
        public ComponentSetDef ComponentSet;
    }
}
