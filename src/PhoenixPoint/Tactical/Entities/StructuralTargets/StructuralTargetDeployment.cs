/*
 * Placement actor that spawns a StructuralTarget at its own position when it enters play. Unless
 * the mission data turns off structural targets, OnEnterPlay spawns one target, and it does so
 * only while _spawnedStructuralTarget is empty. Spawning builds instance data from the def's
 * component set, with facility ID, UI offsets, armor and health scaled by the starting ratio and
 * the mission's integrity. It then snaps the target to the grid, copies rotation and scale, links
 * the target back to this deployment and enters it into play.
 */
using Base;
using Base.Core;
using Base.Entities;
using Base.Levels;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Tactical.Levels;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Entities.StructuralTargets
{
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalActorBase))]
    public class StructuralTargetDeployment : TacticalActorBase
    {
        private StructuralTargetDeploymentDef StructuralTargetDeploymentDef
        {
            get
            {
                return (StructuralTargetDeploymentDef)BaseDef;
            }
        }

        /// <summary>
        /// Copied into the spawned target's instance data.
        /// </summary>
        public int FacilityID { get; set; }

        protected override void OnEnterPlay()
        {
            // TacMissionDef is read from TacticalLevel right below, so Initialize runs first
            // whenever no level is set yet.
            if (TacticalLevel == null)
            {
                Initialize();
            }
            base.OnEnterPlay();
            TacMissionDef tacMissionDef = TacticalLevel.TacMissionDef;
            // With no mission def a target spawns at full integrity; with one it spawns only if
            // CrateStructuralTargets is set, at the mission's StructuralTargetsIntegrity; an
            // existing target prevents a second spawn.
            if ((!(tacMissionDef != null) || tacMissionDef.MissionData.CrateStructuralTargets) && _spawnedStructuralTarget == null)
            {
                _spawnedStructuralTarget = SpawnStructuralTarget(tacMissionDef != null ? tacMissionDef.MissionData.StructuralTargetsIntegrity : 1f);
            }
        }

        /// <summary>
        /// Optionally puts this transform first, drops null entries and removes duplicates, so this
        /// transform appears once even if it is also in the list.
        /// </summary>
        public IEnumerable<Transform> GetRootObjects()
        {
            if (UseSelfAsRootObject)
            {
                return (from t in Global.Enumerate(new Transform[]
                    {
                        transform
                    }).Concat(_rootObjects)
                    where t != null
                    select t).Distinct();
            }
            return (from t in _rootObjects
                    where t != null
                    select t).Distinct();
        }

        private StructuralTarget SpawnStructuralTarget(float initalHealthRatio = 1f)
        {
            TacActorData tacActorData = new TacActorData
            {
                ComponentSetTemplate = StructuralTargetDeploymentDef.ComponentSet
            };
            if (ViewElementDef != null)
            {
                tacActorData.ViewElementDef = ViewElementDef;
            }
            var baseData = tacActorData.GenerateInstanceData();
            // The component set must produce StructuralTargetInstanceData, since the next lines
            // write to the result without a check.
            StructuralTargetInstanceData structuralTargetInstanceData = baseData as StructuralTargetInstanceData;
            structuralTargetInstanceData.FacilityID = FacilityID;
            structuralTargetInstanceData.UIElementWorldOffset = UIElementWorldOffset;
            structuralTargetInstanceData.UIElementScreenOffset = UIElementScreenOffset;
            // MaxHealth 200 with StartingHealthRatio 0.5 and integrity 0.8 gives 200 × 0.5 × 0.8 =
            // 80 HP.
            structuralTargetInstanceData.Health = Mathf.RoundToInt(MaxHealth * StartingHealthRatio * initalHealthRatio);
            structuralTargetInstanceData.Armor = MaxArmor;
            structuralTargetInstanceData.Source = this;
            // Health at or below 5 only triggers a log message; the spawn goes ahead anyway.
            if (Utl.LesserThanOrEqualTo(structuralTargetInstanceData.Health, 5f, 1E-05f))
            {
                Debug.Log(string.Format("Spawning {0} structural target with low health: {1:0.00} HP. StartingHealthRatio {2}. InitialHealthRatio {3}.", name, structuralTargetInstanceData.Health, StartingHealthRatio, initalHealthRatio), this);
            }
            StructuralTarget structuralTarget = ActorSpawner.SpawnActor<StructuralTarget>(tacActorData.GenerateInstanceComponentSetDef(), baseData, false);
            GameObject targetObject = structuralTarget.gameObject;
            Transform deploymentTransform = base.transform;
            // Only the position is snapped to the grid; rotation and scale are copied unchanged
            // from the deployment.
            targetObject.transform.position = TacticalMap.SnapXZToGrid(deploymentTransform.position);
            targetObject.transform.rotation = deploymentTransform.rotation;
            targetObject.transform.localScale = deploymentTransform.localScale;
            // The back link to this deployment is set before the target enters play.
            structuralTarget.Deployment = this;
            structuralTarget.DoEnterPlay();
            return structuralTarget;
        }

        /// <summary>
        /// FormerlySerializedAs lets data serialized under the name "RootObjects" load into this
        /// field.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("RootObjects")]
        private List<Transform> _rootObjects;

        public ViewElementDef ViewElementDef;

        public bool UseSelfAsRootObject = true;

        [Header("Gameplay")]
        public int MaxHealth;

        public int MaxArmor;

        public int StructuralValue;

        [Header("Visuals")]
        public Vector3 UIElementWorldOffset = Vector3.zero;

        public Vector3 UIElementScreenOffset = Vector3.zero;

        /// <summary>
        /// Multiplied with MaxHealth and the mission integrity to get the spawned health.
        /// </summary>
        public float StartingHealthRatio = 1f;

        /// <summary>
        /// Holds the spawned target; while it is set, OnEnterPlay skips spawning.
        /// </summary>
        [SerializeMember]
        private StructuralTarget _spawnedStructuralTarget;
    }
}
