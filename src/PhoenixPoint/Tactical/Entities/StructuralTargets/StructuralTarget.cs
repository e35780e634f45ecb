/*
 * Turns one or more scene objects into a single tactical actor that can be targeted, damaged,
 * highlighted and destroyed. The root objects come from Deployment when it is set, otherwise from
 * the actor's own transform. On entering play, each root object gets solid copies of its colliders
 * under a new "HitColliders" child, along with a damage receiver and an aim point. The original
 * colliders are turned into convex triggers, and their settings are recorded so Die can restore
 * them. The actor is then checked for floor support and destroyed if it has none. Health and armor
 * limits come from Deployment or the def, and facility id, armor and UI offsets go to and from
 * instance data.
 */
using Base;
using Base.Core;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Destruction;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.StructuralTargets
{
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalActorBase))]
    public class StructuralTarget
        : TacticalActorBase, StatHolder, ITurnBased, ITargetDummyProvider, IHighlightable, IUnitResultHolder
    {
        /// <summary>
        /// Optional scene-side setup. When non-null it supplies the root objects, the health and
        /// armor limits and the structural value. When null, the actor's own transform and the def
        /// are used instead.
        /// </summary>
        [NonSerialized]
        [SerializeMember]
        public StructuralTargetDeployment Deployment;

        /// <summary>
        /// Limits are set in UpdateStats, the stat is reduced in ApplyDamageInternal, and its value
        /// is saved and loaded with the instance data.
        /// </summary>
        public readonly StatusStat Armor = new StatusStat();
        /// <summary>
        /// Stays -1 unless loaded instance data carries a FacilityID greater than zero.
        /// </summary>
        public int FacilityID { get; private set; } = -1;

        /// <summary>
        /// Filled by InitRootObjects with only those root objects that had at least one collider.
        /// Aim points, damage receivers and highlight renderers are all derived from this list.
        /// </summary>
        private readonly List<RootObjectInfo> _rootObjects = new List<RootObjectInfo>();
        protected StructuralTargetDummy _targetDummy;


        /// <summary>
        /// Returns the armor stat's value as the average, because this actor has a single armor
        /// pool.
        /// </summary>
        public override float GetAverageArmor()
        {
            return Armor;
        }

        /// <summary>
        /// Taken from Deployment in UpdateStats; 0 when there is no deployment.
        /// </summary>
        public int StructuralValue { get; private set; }

        private StructuralTargetDef StructuralTargetDef
        {
            get => (StructuralTargetDef)BaseDef;
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public StructuralTargetDummy TargetDummy => _targetDummy ?? (_targetDummy = new StructuralTargetDummy(this));
        public ITargetDummy ITargetDummy => TargetDummy;
        /// <summary>
        /// True only once TargetDummy has been read at least once and the game object is active.
        /// </summary>
        public bool IsDummyReady => gameObject.activeSelf && _targetDummy != null;


        public HighlightControllerComponent HighlightController { get; protected set; }



        /// <summary>
        /// Per-root-object state built in InitRootObjects: the generated hit-collider holder, its
        /// damage receiver, the renderers used for highlighting, the combined bounds of the copied
        /// colliders, and the original colliders.
        /// </summary>
        private class RootObjectInfo
        {
            public Transform Transform;
            public Bounds Bounds;
            public GameObject HitCollidersObj;
            public IDamageReceiver DamageReceiver;
            public Renderer[] Renderers;
            public readonly List<ColliderInfo> Colliders = new List<ColliderInfo>();
        }

        /// <summary>
        /// Remembers an original collider's trigger and convex flags from before InitRootObjects
        /// changed them, so RestoreRootObjects can put them back.
        /// </summary>
        private class ColliderInfo
        {
            public Collider Collider;
            public bool Trigger;
            public bool Convex;
        }


        /// <summary>
        /// The order matters here. The support check reads colliders through _rootObjects, so
        /// InitRootObjects must run before it.
        /// </summary>
        protected override void OnEnterPlay()
        {
            base.OnEnterPlay();

            IEnumerable<Transform> rootObjects = (Deployment != null) ? Deployment.GetRootObjects() : Enumerable.Repeat(transform, 1);
            InitRootObjects(rootObjects.ToList());
            InitHighlightComponent();
            CheckSupportAndDestroy();
        }

        /// <summary>
        /// Takes the box around all original colliders and grows its size by 0.2 on each axis, so a
        /// 2×2×2 box becomes 2.2 with extents 1.1. If that box touches nothing on the floor layers,
        /// the actor is killed with 999999 health damage and an upward push. If the collider bounds
        /// cannot be built, only a warning is logged and the actor survives.
        /// </summary>
        private void CheckSupportAndDestroy()
        {
            var aabb = Boxify.GetBoundsOfColliders(GetColliders().ToArray(), out var bounds);
            if (aabb)
            {
                bounds.Expand(new Vector3(.2f, .2f, .2f));
                if (!Physics.CheckBox(bounds.center, bounds.extents, Quaternion.identity, UnityLayers.FloorAllMask))
                {
                    Debug.Log($"StructuralTarget: destoryed with no support {this}", this);
                    ApplyDamage(new DamageResult
                    {
                        ArmorDamage = 0f,
                        HealthDamage = 999999f,
                        ImpactForce = Vector3.up * 200f,
                        DamageOrigin = bounds.center
                    });
                }
            }
            else
            {
                Debug.LogWarning($"StructuralTarget: {this} has broken colliders.", this);
            }
        }

        /// <summary>
        /// Repeats the floor check whenever the supporting structure changes, so a target whose
        /// floor is destroyed falls with it.
        /// </summary>
        public override void OnSupportStructChanged()
        {
            base.OnSupportStructChanged();
            CheckSupportAndDestroy();
        }

        /// <summary>
        /// FacilityID and armor are restored only when the saved id is above zero, so non-facility
        /// targets keep the armor set by ResetStatValues. The UI offsets override the view def only
        /// when non-zero; a zero vector leaves the def's own offsets in place.
        /// </summary>
        public override void ProcessInstanceData(ActorInstanceData instanceData)
        {
            base.ProcessInstanceData(instanceData);

            StructuralTargetInstanceData data = (StructuralTargetInstanceData)instanceData;

            if (data.FacilityID > 0)
            {
                FacilityID = data.FacilityID;
                Armor.Set(data.Armor);
            }

            if (!Base.Utils.Maths.Utl.IsZero(data.UIElementWorldOffset))
            {
                TacticalActorViewBase.TacticalActorViewBaseDef.UIElementWorldOffsetOverride = data.UIElementWorldOffset;
            }
            if (!Base.Utils.Maths.Utl.IsZero(data.UIElementScreenOffset))
            {
                TacticalActorViewBase.TacticalActorViewBaseDef.UIElementScreenOffsetOverride = data.UIElementScreenOffset;
            }
        }

        /// <summary>
        /// Stores the UI tracker's current offsets, so that on reload ProcessInstanceData reapplies
        /// any that are non-zero.
        /// </summary>
        protected override void RecordInstanceData(ActorInstanceData instData)
        {
            base.RecordInstanceData(instData);

            StructuralTargetInstanceData data = (StructuralTargetInstanceData)instData;
            data.FacilityID = FacilityID;
            data.Armor = Armor.Value;
            data.UIElementWorldOffset = TacticalActorViewBase.UIActorElement.UIObjectTracker.WorldOffset;
            data.UIElementScreenOffset = TacticalActorViewBase.UIActorElement.UIObjectTracker.ScreenOffset;
        }

        /// <summary>
        /// Delegates to the serialization data, which must implement IUnitResultHolder, as
        /// StructuralTargetInstanceData does.
        /// </summary>
        public IUnitResultData GenerateUnitResultData()
        {
            return ((IUnitResultHolder)SerializationData).GenerateUnitResultData();
        }

        public Transform[] GetRootObjects()
        {
            return _rootObjects.Select(ro => ro.Transform).ToArray();
        }

        public IEnumerable<IDamageReceiver> GetDamageReceivers()
        {
            return _rootObjects.Select(ro => ro.DamageReceiver);
        }

        /// <summary>
        /// Returns the original scene colliders, not the HitColliders copies, and skips any that
        /// have been destroyed.
        /// </summary>
        public IEnumerable<Collider> GetColliders()
        {
            return _rootObjects.SelectMany(x => x.Colliders).Select(x => x.Collider).Where(c => c != null);
        }

        /// <summary>
        /// Each matching collider's position is snapped onto the floor layers through Map.SnapXYZ.
        /// </summary>
        public IEnumerable<Vector3> GetInteractablePositions(string interactableTag)
        {
            return GetColliders().Where(c => c.CompareTag(interactableTag))
                .Select(c => Map.SnapXYZ(c.transform.position, UnityLayers.FloorAllMask));
        }

        public IEnumerable<GameObject> GetHitColliderObjects()
        {
            return _rootObjects.Select(x => x.HitCollidersObj);
        }

        /// <summary>
        /// The transform must be one of the registered root objects; otherwise First throws. Every
        /// destructible under that root object gets the same sphere of damage.
        /// </summary>
        public void ApplyDamageToRootObject(Transform rootObjTx, Vector3 center, float radius, float force)
        {
            foreach (DestructableBase destructable in _rootObjects.First(ro => ro.Transform == rootObjTx).Transform.GetComponentsInChildren<DestructableBase>())
            {
                destructable.ApplyDamage(center, radius, force);
            }
        }

        /// <summary>
        /// Uses the root object's stored bounds as the damage sphere, with the center as origin and
        /// the extents' length as radius; extents (1, 2, 2) give radius 3. The center is returned
        /// to the caller.
        /// </summary>
        public Vector3 ApplyDamageToRootObject(Transform rootObjTx, float force)
        {
            RootObjectInfo rootObject = _rootObjects.First(ro => ro.Transform == rootObjTx);
            foreach (DestructableBase destructable in rootObject.Transform.GetComponentsInChildren<DestructableBase>())
            {
                destructable.ApplyDamage(rootObject.Bounds.center, rootObject.Bounds.extents.magnitude, force);
            }
            return rootObject.Bounds.center;
        }



        private const string HitCollidersObjectName = "HitColliders";
        private const string AimPointObjectName = "AimPoint";

        /// <summary>
        /// For each root object: null entries and objects without colliders are logged and skipped,
        /// so they never get a receiver or an aim point. A kept root object gets a "HitColliders"
        /// child holding the damage receiver and a solid copy of every collider, plus an "AimPoint"
        /// placed at the center of those copies' combined bounds. Each original is then made a
        /// trigger after its flags are recorded.
        /// </summary>
        private void InitRootObjects(List<Transform> rootObjects)
        {
            _rootObjects.Clear();
            if (rootObjects.Any(tx => tx == null))
            {
                string failSafeDeploymentName = Deployment == null ? name : Deployment.name;
                string errorMessage = "Structural target " + failSafeDeploymentName + " has missing object in its RootObjects list";
                Debug.LogWarning(errorMessage, Deployment != null ? (UnityEngine.Object)Deployment : this);
            }

            foreach (var rootObj in rootObjects)
            {
                if (rootObj == null) continue;

                Collider[] cols = rootObj.GetComponentsInChildren<Collider>();
                if (cols.Length == 0)
                {
                    string failSafeDeploymentName = Deployment == null ? name : Deployment.name;
                    string errorMessage = "Structural target " + failSafeDeploymentName + " does not have any colliders in its root object " + rootObj.name;
                    Debug.LogWarning(errorMessage, Deployment != null ? (UnityEngine.Object)Deployment : this);
                    continue;
                }
                RootObjectInfo rootObjInfo = new RootObjectInfo
                {
                    Transform = rootObj.transform,
                    Renderers = rootObj.GetComponentsInChildren<Renderer>()
                };
                _rootObjects.Add(rootObjInfo);

                // Parented without keeping world position, so the holder sits at the root object's
                // origin.
                GameObject rootObject = new GameObject(HitCollidersObjectName);
                rootObject.transform.SetParent(rootObj, false);
                rootObjInfo.HitCollidersObj = rootObject;

                // Kept at its world position when parented. Its final position is set to the
                // bounds center after the collider loop.
                GameObject aimGameObject = new GameObject(AimPointObjectName);
                aimGameObject.transform.SetParent(rootObj);

                StructuralTargetRootObjectDamageReceiver damageReceiver = rootObject.AddComponent<StructuralTargetRootObjectDamageReceiver>();
                damageReceiver.StructuralTarget = this;
                damageReceiver.AimPoint = aimGameObject.transform;
                rootObjInfo.DamageReceiver = damageReceiver;
                // The DamageProxy lets anything that hits the copied colliders on this object
                // reach the structural target through its damage receiver.
                rootObject.AddComponent<DamageProxy>().SetAgent(new DamageReceiverProxy(damageReceiver));

                Base.Utils.Maths.AABB aabb = Base.Utils.Maths.AABB.Empty();
                foreach (Collider original in cols)
                {
                    GameObject hitColliderObject = new GameObject(original.gameObject.name + "_COL");

                    // First parenting to the original with local values reset gives the copy the
                    // original's exact world pose. Re-parenting under HitColliders with world
                    // position kept then preserves that pose.
                    hitColliderObject.transform.SetParent(original.transform, false);
                    hitColliderObject.transform.SetParent(rootObject.transform, true);

                    // Copies of originals on any non-Default layer go to the Characters layer.
                    // Copies of Default-layer originals keep the new object's default layer.
                    if (original.gameObject.layer != UnityLayers.Default.Index)
                    {
                        hitColliderObject.layer = UnityLayers.Characters.Index;
                    }

                    Collider copyCollider = (Collider)Base.UnityUtil.CopyComponent(hitColliderObject, original);
                    // The copy is always solid, even when the original was a trigger, because the
                    // original is about to become a trigger itself.
                    copyCollider.isTrigger = false;

                    if (copyCollider is MeshCollider mc && !mc.convex)
                    {
                        Debug.LogWarning($"Structural target {rootObj} has a collider {original} that is not convex. This can cause the melee attacks against it not to register.", original);
                    }

                    Bounds bounds = copyCollider.bounds;
                    aabb.Encapsulate(Base.Utils.Maths.AABB.FromCenterExtents(bounds.center, bounds.extents));

                    // The original flags are captured here, before the two changes below overwrite
                    // them.
                    ColliderInfo colInfo = new ColliderInfo
                    {
                        Collider = original,
                        Trigger = original.isTrigger,
                        Convex = (original is MeshCollider col) ? col.convex : false
                    };
                    rootObjInfo.Colliders.Add(colInfo);

                    // Mesh colliders are made convex before becoming triggers, since Unity trigger
                    // mesh colliders need convex meshes.
                    if (original is MeshCollider)
                    {
                        ((MeshCollider)original).convex = true;
                    }
                    original.isTrigger = true;
                }
                // The bounds come from the copies, which share the originals' world poses.
                rootObjInfo.Bounds = aabb.ToBounds();

                aimGameObject.transform.position = aabb.Center;
            }
            
        }

        /// <summary>
        /// Undoes InitRootObjects. It destroys the HitColliders holder with its copies and damage
        /// receiver, and puts back each surviving original's trigger and convex flags. A map update
        /// over each root object's bounds is requested only when there is a deployment.
        /// </summary>
        private void RestoreRootObjects()
        {
            foreach (var rootObj in _rootObjects)
            {
                if (Deployment != null)
                {
                    Map.RequestMapUpdate(new TacticalMap.MapUpdateRequest(rootObj.Bounds, "Restoring Root Object " + (rootObj?.Transform != null ? rootObj.Transform.name : "") + " after structural " + name + " has died."));
                }
                Destroy(rootObj.HitCollidersObj);
                foreach (ColliderInfo colInfo in rootObj.Colliders)
                {
                    if (colInfo.Collider)
                    {
                        colInfo.Collider.isTrigger = colInfo.Trigger;
                        if (colInfo.Collider is MeshCollider)
                        {
                            ((MeshCollider)colInfo.Collider).convex = colInfo.Convex;
                        }
                    }
                }
            }
        }

        private void InitHighlightComponent()
        {
            HighlightController = gameObject.AddComponent<HighlightControllerComponent>();
            HighlightController.Init(this);
        }

        /// <summary>
        /// Colliders are restored before base death handling, so the originals are solid again when
        /// the actor is removed.
        /// </summary>
        protected override void Die()
        {
            RestoreRootObjects();
            base.Die();
        }

        /// <summary>
        /// Registers this actor's Status stats before the base setup runs.
        /// </summary>
        protected override void SetupStats()
        {
            this.RegisterStats(Status);
            base.SetupStats();
            
        }

        /// <summary>
        /// Limits come from Deployment when present and from the def otherwise. Ceiling rounding
        /// makes a leftover fraction of health count as a whole point, for example 0.4 becomes 1.
        /// </summary>
        public override void UpdateStats()
        {
            base.UpdateStats();
            Health.SetMin(0);
            Health.SetMax((Deployment != null) ? Deployment.MaxHealth : StructuralTargetDef.MaxHealth);
            Health.RoundingMode = Base.Entities.Statuses.StatRoundingMode.Ceil;

            Armor.SetMin(0);
            Armor.SetMax((Deployment != null) ? Deployment.MaxArmor : StructuralTargetDef.MaxArmor);

            StructuralValue = (Deployment != null) ? Deployment.StructuralValue : 0;
        }



        /// <summary>
        /// Runs after the base reset so health and armor start full, using the limits from
        /// UpdateStats.
        /// </summary>
        protected override void ResetStatValues()
        {
            base.ResetStatValues();
            Health.SetToMax();
            Armor.SetToMax();
        }

        protected override bool OnlyReceiveFullHealthDamage()
        {
            return false;
        }


        /// <summary>
        /// Yields one aim point per registered root object.
        /// </summary>
        public override IEnumerable<Transform> GetAimPoints()
        {
            return _rootObjects.Select(ro => ro.DamageReceiver.GetAimPoint());
        }

        /// <summary>
        /// Armor is touched only if the base accepts the damage. Positive armor damage is
        /// subtracted and shown as a negative "Armor" notification.
        /// </summary>
        protected override bool ApplyDamageInternal(DamageResult damageResult)
        {
            if(base.ApplyDamageInternal(damageResult) == false)
            {
                return false;
            }

            if (damageResult.ArmorDamage > 0)
            {
                GetArmor().Subtract(damageResult.ArmorDamage);
                TacticalActorViewBase.ShowNotification("Armor", -damageResult.ArmorDamage, this);
            }
            return true;
        }

        public override DamageApplicationType GetApplicationType()
        {
            return DamageApplicationType.Object;
        }

        public override DamagebleType GetDamageableType()
        {
            return DamagebleType.Actor;
        }

        public override StatusStat GetArmor()
        {
            return Armor;
        }

        /// <summary>
        /// Uses the first root object's aim point; with no registered root objects, First throws.
        /// </summary>
        public override Transform GetAimPoint()
        {
            return GetAimPoints().First();
        }

        #region IECS Interface - TurnBased, Highlightable, ITaggable
        
        /// <summary>
        /// GetComponents also returns this actor, so it is skipped to avoid calling itself. Every
        /// other turn-based component on the object gets the call.
        /// </summary>
        public void StartTurn()
        {
            foreach (ITurnBased tb in GetComponents<ITurnBased>())
            {
                if (tb != (ITurnBased)this) // could be a component that has us as a field
                {
                    tb.StartTurn();
                }
            }
        }

        public void EndTurn()
        {
            foreach (ITurnBased tb in GetComponents<ITurnBased>())
            {
                if (tb != (ITurnBased)this) // could be a component that has us as a field
                {
                    tb.EndTurn();
                }
            }
        }

        /// <summary>
        /// Returns false until InitHighlightComponent has created the controller.
        /// </summary>
        public bool Highlight(bool highlight, bool friendly, bool ability)
        {
            return HighlightController != null && HighlightController.Highlight(highlight, friendly, ability);
        }

        public void SetSpecialShader(Shader shader)
        {
            if (HighlightController != null)
            {
                HighlightController.SetSpecialShader(shader);
            }
        }

        /// <summary>
        /// Enumerated lazily. Renderers destroyed since initialization and particle renderers are
        /// skipped.
        /// </summary>
        public IEnumerable<Renderer> GetHighlightableRenderers()
        {
            foreach (RootObjectInfo rootObj in _rootObjects)
            {
                foreach (Renderer renderer in rootObj.Renderers)
                {
                    if (renderer == null || renderer is ParticleSystemRenderer) continue;
                    yield return renderer;
                }
            }
        }

        public bool HasHighlightGameTag(GameTagDef gameTag)
        {
            return GameTags.Contains(gameTag);
        }

        #endregion
    }
}
