/*
 * Controls how a tactical actor looks in the level: its healthbar UI element, two optional lights
 * found in its addon hierarchy, the renderers and lights of its addons, a beacon shown when it is
 * only located, and a slower timing scale while it is not visible. The lifecycle calls come in
 * order: OnActorInitialized stores the actor, its status component and its camera colliders;
 * OnActorEnteredPlay builds the UI and subscribes to addon visual creation; OnActorExitedPlay
 * undoes both. SetShownMode, RequestForceHidden and ClearForceHidden all lead to
 * SetShownModeInternal, which applies the mode. It also turns loosely typed notification arguments
 * into healthbar messages and condenses statuses and abilities into lists for the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Localization;
using Base.Rendering.ObjectRendering;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    /// <summary>
    /// Base View component for a tactical actor.
    /// </summary>
    public class TacticalActorViewBase : ViewComponent, IActorLifecycleListener
    {
        /// <summary>
        /// Looked up through Def&lt;T&gt;() on every access rather than cached.
        /// </summary>
        public TacticalActorViewBaseDef TacticalActorViewBaseDef { get => this.Def<TacticalActorViewBaseDef>(); }

        // base TacticalActor
        public TacticalActorBase ActorBase { get; protected set; }

        /// <summary>
        /// ShownMode is the state actually applied, while _targetShownMode is the last one
        /// requested; the two differ while a force-hidden request is active.
        /// </summary>
        public KnownState ShownMode { get; protected set; } = KnownState.Revealed;
        private KnownState _targetShownMode = KnownState.Revealed;
        /// <summary>
        /// Counts nested hide requests so that several callers can hide the actor at once without
        /// undoing each other.
        /// </summary>
        public RefCountedBool ForceHidden { get; private set; } = new RefCountedBool();

        public bool IsRevealed { get => ShownMode == KnownState.Revealed; }
        public bool IsLocated { get => ShownMode == KnownState.Located; }

        // The UIActorElement instance on this actor
        public UIActorElement UIActorElement { get; protected set; }
        /// <summary>
        /// Null when the UI element has not been created or does not implement IHealthbar, so
        /// callers check it first.
        /// </summary>
        public IHealthbar Healthbar { get => UIActorElement as IHealthbar; }

        /// <summary>
        /// The beacon that appears on the level map when this actor is located.
        /// </summary>
        private GameObject _locatedBeaconInstance;

        /// <summary>
        /// The transform named after the <see cref="TacticalActorViewBaseDef.LineOfSightLightName" /> string in the addon HIERARCHY
        /// This is the field of view related light for AIs that will become visible when they activate their line of sight.
        /// </summary>
        private Transform _lineOfSightLight;

        /// <summary>
        /// The transform named after the <see cref="TacticalActorViewBaseDef.UpperHighlighLightName" /> string in the addon hierarchy.
        /// This light is used to add more color contrast on american soldiers.
        /// </summary>
        private Transform _upperHighlightLight;

        /// <summary>
        /// Added to the actor's TimingScale while the actor is neither fully shown nor located; the
        /// flag below keeps AddScale and RemoveScale paired, so the scale is never added twice or
        /// removed when absent.
        /// </summary>
        private const float InvisibleTimeScale = 4f;
        private bool _hasAddedTimeScale = false;

        /// <summary>
        /// May be null if the actor has no StatusComponent; GetStatuses then returns an empty list.
        /// </summary>
        private StatusComponent _statusComponent;

        // collider used while raycasting through the UI
        private Collider[] _cameraColliders;

        /// <summary>
        /// The custom actor's camera Colliders
        /// </summary>
        public Collider[] SelectionColliders
        {
            // Built on first access if OnActorInitialized has not cached it yet; it is not rebuilt
            // later, so colliders added to the actor afterwards are not included.
            get 
            {
                if (_cameraColliders == null)
                    CacheCameraColliders();

                return _cameraColliders;
            }
        }

        /// <summary>
        /// Called when a new actor instance is initialized. Called before entering play.
        /// </summary>
        /// <param name="actor">The new actor</param>
        public virtual void OnActorInitialized(ActorComponent actor)
        {
            // The cast throws if the actor is not a TacticalActorBase; every other member relies
            // on ActorBase being set here.
            ActorBase = (TacticalActorBase)actor;
            _statusComponent = actor.GetComponent<StatusComponent>();
            CacheCameraColliders();
        }

        /// <summary>
        /// Called when the actor enters play.
        /// </summary>
        /// <param name="actor">The new actor</param>
        public virtual void OnActorEnteredPlay(ActorComponent actor)
            {
            // A new UI element is made each time the actor enters play, and OnActorExitedPlay
            // calls Done on it.
            this.UIActorElement = this.CreateUIActorElement(actor);
                
                if (this.ActorBase.AddonsManager != null)
                {
                    // Addons whose visuals are created later get their renderers set from the
                    // current ShownMode; OnActorExitedPlay removes this handler.
                    this.ActorBase.AddonsManager.AddonVisualsCreated += this.RefreshAddonRenderers;
                    
                    // The line-of-sight light starts inactive and only SetShownModeInternal turns
                    // it on. Its intensity comes from the global character lighting settings,
                    // which assumes the found transform carries a Light.
                    this._lineOfSightLight = this.ActorBase.AddonsManager.FindTransform(this.TacticalActorViewBaseDef.LineOfSightLightName, true);
                    if (this._lineOfSightLight != null)
                    {
                        this._lineOfSightLight.gameObject.SetActive(false);
                        this._lineOfSightLight.GetComponent<Light>().intensity = LightingSettingsCharacters.Instance.CharacterLightsIntensity;
                    }
                    
                    // The upper highlight light also starts off, and only SetUpperHighlightLight
                    // switches it.
                    this._upperHighlightLight = this.ActorBase.AddonsManager.FindTransform(this.TacticalActorViewBaseDef.UpperHighlighLightName, true);
                    
                    if (this._upperHighlightLight != null)
                    {
                        this._upperHighlightLight.gameObject.SetActive(false);
                    }
                }
            }

        /// <summary>
        /// Called when this actor exits play.
        /// </summary>
        /// <param name="actor">The old actor</param>
        public virtual void OnActorExitedPlay(ActorComponent actor)
        {
            if (this.UIActorElement != null)
            {
                this.UIActorElement.Done();
            }

            if (this.ActorBase.AddonsManager != null)
            {
                this.ActorBase.AddonsManager.AddonVisualsCreated -= this.RefreshAddonRenderers;
            }
        }

        /// <summary>
        /// Creates the actor's UIElement
        /// </summary>
        /// <param name="actor">The actor that should own the UI</param>
        /// <returns>The created <see cref="UIActorElement"/> instance</returns>
        private UIActorElement CreateUIActorElement(ActorComponent actor)
        {
            var element = Instantiate(TacticalActorViewBaseDef.UIElementPrefab)
                .GetComponent<UIActorElement>();

            element.Init(actor);

            // An override takes precedence over the regular offset, and a zero vector counts as
            // not set. For example, a zero override with UIElementWorldOffset (0,2,0) gives a
            // world offset of (0,2,0); if both are zero, the tracker keeps its own value.
            if(!Base.Utils.Maths.Utl.IsZero(TacticalActorViewBaseDef.UIElementWorldOffsetOverride) )
            {
                element.UIObjectTracker.WorldOffset = TacticalActorViewBaseDef.UIElementWorldOffsetOverride;
            }
            else
            if (!Base.Utils.Maths.Utl.IsZero(TacticalActorViewBaseDef.UIElementWorldOffset))
            {
                element.UIObjectTracker.WorldOffset = TacticalActorViewBaseDef.UIElementWorldOffset;
            }

            // Screen offsets follow the same rule as world offsets.
            if (!Base.Utils.Maths.Utl.IsZero(TacticalActorViewBaseDef.UIElementScreenOffsetOverride))
            {
                element.UIObjectTracker.ScreenOffset = TacticalActorViewBaseDef.UIElementScreenOffsetOverride;
            } else if (!Base.Utils.Maths.Utl.IsZero(TacticalActorViewBaseDef.UIElementScreenOffset))
            {
                element.UIObjectTracker.ScreenOffset = TacticalActorViewBaseDef.UIElementScreenOffset;
            }

            return element;
        }

        /// <summary>
        /// Sets the activation state of the view field <see cref="_lineOfSightLight" />
        /// </summary>
        /// <param name="active">The state of the gameObject</param>
        public void SetLineOfSightLight(bool active)
        {
            // No-op when the light was not found in the addon hierarchy.
            if (this._lineOfSightLight != null)
            {
                this._lineOfSightLight.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Sets the activation state of the view field <see cref="_upperHighlightLight" />
        /// </summary>
        /// <param name="active">The state of the gameObject</param>
        public void SetUpperHighlightLight(bool active)
        {
            if (this._upperHighlightLight != null)
            {
                this._upperHighlightLight.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Hides this unit temporarily.
        /// Used for the level start for instance, so that we actually see
        /// the units fly down on their parachutes.
        /// </summary>
        public void RequestForceHidden()
        {
            // Only the first request hides the actor. For example, two requests followed by one
            // clear leave it hidden, and the second clear shows it again.
            ForceHidden.IncRef();

            if (ForceHidden.RefCount == 1)
            {
                SetShownModeInternal(KnownState.Hidden);
            }
        }

        /// <summary>
        /// Stops hiding this unit.
        /// </summary>
        public void ClearForceHidden()
        {
            ForceHidden.DecRef();
            
            if (ForceHidden.RefCount == 0)
            {
                // Restores the most recently requested mode, which SetShownMode may have changed
                // while the actor was hidden.
                SetShownModeInternal(_targetShownMode);
            }
        }

        /// <summary>
        /// Records the requested mode; while force-hidden, the actor stays Hidden and the request
        /// takes effect once the last hide request is cleared. The early return compares against
        /// the requested mode, not against ShownMode.
        /// </summary>
        public void SetShownMode(KnownState state)
        {
            if (state == _targetShownMode)
                return;

            _targetShownMode = state;
            SetShownModeInternal(ForceHidden ? KnownState.Hidden : _targetShownMode);
        }
        /// <summary>
        /// Returns the first argument whose runtime type is T. A null entry never matches, and a
        /// boxed value only matches its own type, so a boxed int is not found when T is float.
        /// </summary>
        protected bool GetArgWithType<T>(object[] args, out T arg)
        {
            foreach (var a in args)
            {
                if (a is T)
                {
                    arg = (T)a;
                    return true;
                }
            }
            arg = default(T);

            return false;
        }
        public virtual void ShowNotification(string id, params object[] args)
        {
            // Notifications are dropped while the actor is out of play or has no healthbar.
            if (!ActorBase.InPlay || Healthbar == null)
            {
                return;
            }

            Sprite image = null;
            string notificationText = null;
            int? number = default;

            // Checks run in a fixed order and later matches overwrite image, notificationText and number from
            // earlier ones, so damage and keyword details take precedence. For example a float 3.7
            // gives number 3, but an int argument replaces it.
            if (args.Length != 0)
            {
                if (GetArgWithType(args, out float floatValue))
                {
                    number = (int)floatValue;
                }
                if (GetArgWithType(args, out int intValue))
                {
                    number = intValue;
                }
                if (GetArgWithType(args, out TacticalAbility ability))
                {
                    image = ability.TacticalAbilityDef.ViewElementDef.SmallIcon;
                    notificationText = ability.TacticalAbilityDef.ViewElementDef.DisplayName1.Localize().ToUpperInvariant();
                }
                if (GetArgWithType(args, out TacStatus status))
                {
                    image = status.TacStatusDef.Visuals.SmallIcon;
                    notificationText = status.TacStatusDef.Visuals.DisplayName1.Localize();
                    if (string.IsNullOrWhiteSpace(notificationText))
                    {
                        notificationText = status.TacStatusDef.Visuals.Name;
                        Debug.LogWarning("No localization found for status " + notificationText);
                    }
                }
                if (GetArgWithType(args, out ItemSlot itemslot))
                {
                    notificationText = itemslot.DisplayName.ToUpperInvariant();
                }
                if (GetArgWithType(args, out TacticalActor taticalActor))
                {
                    image = taticalActor.ViewElementDef.SmallIcon;
                }
                if (GetArgWithType(args, out Equipment equipment))
                {
                    // The first bool argument marks the equipment as destroyed; without one, the
                    // damaged text is used.
                    bool isDestroyed = false;
                    GetArgWithType(args, out isDestroyed);
                    notificationText = (isDestroyed
                            ? "KEY_DESTROYED_EQUIPMENT".LocalizeWithParams(equipment.TacticalItemDef.ViewElementDef.DisplayName1.Localize())
                            : "KEY_DAMAGED_EQUIPMENT".LocalizeWithParams(equipment.TacticalItemDef.ViewElementDef.DisplayName1.Localize())); ;
                }
                if (GetArgWithType(args, out DamageResult damageResult))
                {
                    // Health damage is truncated toward zero, so 12.9 is shown as 12.
                    number = (int)damageResult.HealthDamage;
                    if (damageResult.DamageTypeDef != null)
                    {
                        image = damageResult.DamageTypeDef.Visuals.SmallIcon;
                        notificationText = damageResult.DamageTypeDef.Visuals.DisplayName1.Localize().ToUpperInvariant();
                    }
                    // For projectile damage, the shoot ability comes from the projectile's own
                    // ability when it is a ShootAbility, otherwise from the first ShootAbilityDef
                    // on the weapon. The icon comes from the payload's top-priority damage type,
                    // with the ability's icon as a fallback.
                    Projectile projectile = TacUtil.GetSourceOfType<Projectile>(damageResult.Source);
                    if (projectile != null)
                    {
                        ShootAbilityDef shootAbilityDef = (projectile.Ability as ShootAbility)?.ShootAbilityDef ?? projectile.Weapon?.WeaponDef.Abilities.OfType<ShootAbilityDef>().FirstOrDefault();
                        if ((bool)shootAbilityDef)
                        {
                            image = projectile.GetDamagePayload().GetTopPriorityDamageType().Visuals.SmallIcon; 
                            if(image == null)
                            {
                                image = shootAbilityDef.ViewElementDef.SmallIcon;
                                Debug.LogError("No projectile icon in the damage type icons.");
                            }
                            notificationText = shootAbilityDef.ViewElementDef.DisplayName1.Localize().ToUpperInvariant();
                        }
                    }
                    // These source checks run after the projectile check, so a status, ability or
                    // voxel source replaces its icon; an ability source replaces only the icon.
                    TacStatus sourceStatus = damageResult.Source as TacStatus;
                    if (sourceStatus != null)
                    {
                        image = sourceStatus.TacStatusDef.Visuals.SmallIcon;
                        notificationText = sourceStatus.TacStatusDef.Visuals.DisplayName1.Localize().ToUpperInvariant();
                    }
                    if (damageResult.Source is TacticalAbility)
                    {
                        image = ((TacticalAbility)damageResult.Source).TacticalAbilityDef.ViewElementDef.SmallIcon;
                    }
                    if (damageResult.Source is TacticalVoxel)
                    {
                        DamageTypeBaseEffectDef damageTypeDef = ((TacticalVoxel)damageResult.Source).GetDamageTypeDef();
                        image = damageTypeDef.Visuals.SmallIcon;
                        notificationText = damageTypeDef.Visuals.DisplayName1.Localize().ToUpperInvariant();
                    }
                }
                // Checked last, so a damage keyword overrides any icon and text taken from the
                // damage result.
                if (GetArgWithType(args, out DamageKeyword keyword))
                {
                    image = keyword.DamageKeywordDef.Visuals.SmallIcon;
                    notificationText = keyword.DamageKeywordDef.Visuals.DisplayName1.Localize().ToUpperInvariant();
                }
            }

            // With no recognised arguments, image, text and number are all null and only the id is
            // passed on.
            Healthbar.AddNotificationMessage(id, image, notificationText, number);
        }

        /// <summary>
        /// Shows or hides this actor.
        /// </summary>
        /// <param name="state">How this actor should be shown now.</param>
        protected virtual void SetShownModeInternal(KnownState state)
        {
            // Does nothing when the mode is unchanged.
            if (state == ShownMode)
                return;

            ShownMode = state;

            var inPlay = ActorBase.InPlay;
            // Full rendering and the beacon require the actor to be in play. The line-of-sight
            // light additionally needs a viewer-faction actor that is not hidden, and character
            // lights enabled globally.
            bool shouldRenderFull = (state == KnownState.Revealed) && inPlay;
            bool shouldRenderBeacon = (state == KnownState.Located) && inPlay;
            bool shouldRenderLOSLight = (ActorBase.IsFromViewerFaction && state != KnownState.Hidden) && inPlay
                && LightingSettingsCharacters.Instance.ActiveCharacterLights;

            SetLineOfSightLight(shouldRenderLOSLight);
            RefreshLocatedBeacon(shouldRenderBeacon);

            // ShownMode must already hold the new value here, because RefreshAddonRenderers reads
            // it rather than taking the state as a parameter.
            if (this.ActorBase.AddonsManager?.RootAddon != null)
            {
                foreach (Addon addon in this.ActorBase.AddonsManager.RootAddon)
                {
                    RefreshAddonRenderers(addon);
                }
            }

            // Normal speed only when the actor is fully shown or located in play; in every other
            // case the InvisibleTimeScale factor is applied.
            RefreshTimeScale(shouldRenderFull || shouldRenderBeacon);

            // force the camera to re-evaluate its distance to the level plane
            this.ActorBase.TacticalLevel.View.CameraDirector.ForcedReset(false);
        }

        /// <summary>
        /// Disabling the component stops Update, which freezes the UI element's hidden state and
        /// viewer ownership until it is enabled again.
        /// </summary>
        public void SuppressHealthbarUpdates(bool suppress)
        {
            this.enabled = !suppress;
        }

        /// <summary>
        /// The UI is shown only for a revealed actor, and only while the current faction is not
        /// AI-controlled.
        /// </summary>
        protected virtual bool ShouldRenderUI()
        {
            var isAIControlled = ActorBase.TacticalLevel.CurrentFaction.IsControlledByAI;
            return ShownMode == KnownState.Revealed && !isAIControlled;
        }

        /// <summary>
        /// Skipped while out of play, which also keeps it from touching a UI element that Done has
        /// released.
        /// </summary>
        private void Update()
        {
            if (!ActorBase.InPlay)
                return;

            // Pending notifications keep the UI visible even when ShouldRenderUI would hide it.
            if (Healthbar != null && Healthbar.ShowingNotifications)
            {
                UIActorElement.SetHidden(false);
                return;
            }

            UIActorElement.SetHidden(!ShouldRenderUI());
            
            // Viewer ownership is pushed to the UI element only when it differs from the actor's
            // faction.
            if (UIActorElement.GetViewerOwned() != ActorBase.IsFromViewerFaction)
            {
                UIActorElement.SetViewerOwned(ActorBase.IsFromViewerFaction);
            }
        }

        private void RefreshTimeScale(bool useNormalSpeed)
        {
            if (useNormalSpeed)
            {
                if (_hasAddedTimeScale)
                {
                    ActorBase.TimingScale.RemoveScale(InvisibleTimeScale, this);
                    _hasAddedTimeScale = false;
                }
            }
            else
            {
                if (!_hasAddedTimeScale)
                {
                    ActorBase.TimingScale.AddScale(InvisibleTimeScale, this);
                    _hasAddedTimeScale = true;
                }
            }
        }

        private void RefreshLocatedBeacon(bool show)
        {
            // The beacon is created lazily: nothing is instantiated merely to hide it.
            if (!show && !_locatedBeaconInstance)
            {
                return;
            }

            if (!_locatedBeaconInstance)
            {
                // Parented to the actor and reset to its local origin, so the beacon follows the
                // actor's position.
                _locatedBeaconInstance = Instantiate<GameObject>(ActorBase.TacticalLevel.View.LocatedBeaconPrefab, ActorBase.transform);
                UnityUtil.ResetTransform(_locatedBeaconInstance.transform);
            }

            _locatedBeaconInstance.SetActive(show);
        }

        /// <summary>
        /// Addons without a visual root are skipped. Every Renderer and Light below an addon is
        /// enabled only when Revealed, so a Located actor is represented only by its beacon.
        /// </summary>
        private void RefreshAddonRenderers(Addon addon)
        {
            if (addon.VisualRoot == null)
            {
                return;
            }
            
            foreach (Component component in addon.GetAllComponents<Component>())
            {
                var renderer = component as Renderer;
                if ((bool)renderer)
                {
                    renderer.enabled = (this.ShownMode == KnownState.Revealed);
                }

                var light = component as Light;
                if ((bool)light)
                {
                    light.enabled = (this.ShownMode == KnownState.Revealed);
                }
            }
        }

        private void CacheCameraColliders()
        {
            // Only colliders on the CameraCollider layer are kept; GetComponentsInChildren without
            // arguments skips inactive objects.
            _cameraColliders = ActorBase.GetComponentsInChildren<Collider>()
                .Where(x => x.gameObject.layer == UnityLayers.CameraCollider.Index)
                .ToArray();
        }

        /// <summary>
        /// Assumes the UI element exists, that is, the actor has entered play.
        /// </summary>
        public virtual void OnSelectedInUI(bool selected) => UIActorElement.SetSelected(selected);

        public void DoCameraChase(bool chaseTransform = false, bool lockInput = false, bool instant = false, bool chaseOnlyOutsideFrame = false)
        {
            // When following the transform, the vector is zero and the camera tracks the moving
            // actor; otherwise it heads to the actor's position at the time of the call.
            DoCameraChaseParam(chaseTransform ? ActorBase.transform : null, chaseTransform ? Vector3.zero : ActorBase.Pos, lockInput, instant, chaseOnlyOutsideFrame);
        }
        public void DoCameraChaseParam(Transform chaseTransform = null, Vector3? chaseVector = null, bool lockInput = false, bool instant = false, bool chaseOnlyOutsideFrame = false)
        {
            // A null chaseVector falls back to the actor's current position, and the chase eases
            // in and out from 0 to 1 over the curve.
            ActorBase.CameraDirector.Hint(CameraHint.ChaseTarget, new CameraChaseParams()
            {
                ChaseVector = chaseVector != null ? chaseVector.Value : ActorBase.Pos,
                ChaseTransform = chaseTransform,
                ChaseCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
                LockCameraMovement = lockInput,
                Instant = instant,
                ChaseOnlyOutsideFrame = chaseOnlyOutsideFrame
            });
        }

        /// <summary>
        /// Ignored when there is no healthbar.
        /// </summary>
        public void UpdateHealthbarPredictions(DamagePrediction prediction)
        {
            if (Healthbar != null)
            {
                Healthbar.DamagePrediction = prediction;
            }
        }

        /// <summary>
        /// One entry per visible status, or one merged entry for a stack of statuses that share a
        /// def.
        /// </summary>
        public class StatusInfo
        {
            public TacStatusDef Def;

            //'Amount' mainly for any resistance statuses.
            public float Value;
            /// <summary>
            /// For a merged entry, Limit and Value are sums over all statuses in the stack.
            /// </summary>
            public float Limit;
            public List<string> TargetSlots = new List<string>();
        }

        /// <summary>
        /// Hidden statuses are filtered out and the rest are sorted ascending by HealthbarPriority.
        /// The list is then consumed from its end, so the result runs from highest to lowest
        /// priority.
        /// </summary>
        public List<StatusInfo> GetStatuses(bool stackAsSingle)
        {
            if (_statusComponent == null)
            {
                return new List<StatusInfo>();
            }

            var result = new List<StatusInfo>();

            List<TacStatus> statuses = _statusComponent.Statuses
                .OfType<TacStatus>()
                .Where(st => st.TacStatusDef.VisibleOnHealthbar != TacStatusDef.HealthBarVisibility.Hidden)
                .OrderBy(st => st.TacStatusDef.HealthbarPriority)
                .ToList();

            while (!statuses.IsEmpty())
            {
                // Entries set to null while merging a stack are skipped here.
                TacStatus last = statuses.PopLast();
                if (last == null)
                {
                    continue;
                }

                // Merging needs both the def's StackMultipleStatusesAsSingleIcon setting and the
                // caller's stackAsSingle. For example, two statuses of one def with values 2 and 3
                // and limits 5 and 5 become a single entry with Value 5 and Limit 10, and their
                // slot names are combined.
                if (last.TacStatusDef.StackMultipleStatusesAsSingleIcon && stackAsSingle)
                {
                    float value = last.Value;
                    float limit = last.Limit;
                    var slots = last.GetTargetSlotsNames();

                    for (int i = 0, count = statuses.Count; i < count; ++i)
                    {
                        var next = statuses[i];
                        if (next != null && next.TacStatusDef == last.TacStatusDef)
                        {
                            // Nulling the entry instead of removing it keeps the loop's indices
                            // and count valid.
                            statuses[i] = null;
                            value += next.Value;
                            limit += next.Limit;
                            slots.AddRange(next.GetTargetSlotsNames());
                        }
                    }

                    result.Add(new StatusInfo
                    {
                        Def = last.TacStatusDef,
                        Value = value,
                        Limit = limit,
                        TargetSlots = slots
                    });
                }
                else
                {
                    result.Add(new StatusInfo
                    {
                        Def = last.TacStatusDef,
                        Value = last.Value,
                        Limit = last.Limit,
                        TargetSlots = last.GetTargetSlotsNames()
                    });
                }
            }

            return result;
        }

        public class AbilityInfo
        {
            public TacticalAbilityDef Def;
            public string LocalizedDescription;
            public ItemDef SourceDef;
        }

        /// <summary>
        /// All sets every bit of a positive int, so it matches both Passive and Active.
        /// </summary>
        [Flags]
        public enum AbilityTypes
        {
            Passive = 1,
            Active = 2,
            All = 0x7fffffff
        }

        /// <summary>
        /// Abilities are skipped when they lack a view def, lack a small icon, or have an empty
        /// localized description. The caller's predicate runs only on abilities that pass these
        /// checks, and the result is sorted ascending by DisplayPriority.
        /// </summary>
        public List<AbilityInfo> GetAbilitiesInfo(AbilityTypes types, Func<TacticalAbility, bool> shouldShowAbility)
        {
            List<AbilityInfo> abilityInfos = new List<AbilityInfo>();

            foreach (TacticalAbility tacticalAbility in this.ActorBase.GetAbilities<TacticalAbility>())
            {
                TacticalAbilityViewElementDef viewElementDef = tacticalAbility.TacticalAbilityDef.ViewElementDef;
                if (!(viewElementDef == null) &&
                    !(viewElementDef.SmallIcon == null) &&
                    !string.IsNullOrEmpty(viewElementDef.Description.Localize()) &&
                    shouldShowAbility(tacticalAbility))
                {
                    // An ability is kept when its active flag matches the requested types. For
                    // example, with only Passive requested, every active ability is dropped.
                    bool isShown = tacticalAbility.TacticalAbilityDef.Active && 
                                (types & TacticalActorViewBase.AbilityTypes.Active) == TacticalActorViewBase.AbilityTypes.Active;
                    isShown = isShown || !tacticalAbility.TacticalAbilityDef.Active && 
                                    (types & TacticalActorViewBase.AbilityTypes.Passive) == TacticalActorViewBase.AbilityTypes.Passive;
                    if (isShown)
                        abilityInfos.Add(new TacticalActorViewBase.AbilityInfo
                        {
                            Def = tacticalAbility.TacticalAbilityDef,
                            LocalizedDescription = tacticalAbility.TacticalAbilityDef.ViewElementDef.GetInterpolatedDescription(tacticalAbility),
                            SourceDef = tacticalAbility.Source is Item
                                ? (tacticalAbility.Source as Item).ItemDef
                                : null
                        });
                }
            }
            abilityInfos.Sort((ab1, ab2) => ab1.Def.ViewElementDef.DisplayPriority - ab2.Def.ViewElementDef.DisplayPriority);
            return abilityInfos;
        }
    }
}
