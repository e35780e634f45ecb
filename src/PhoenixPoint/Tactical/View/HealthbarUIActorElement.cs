/*
 * Shows a tactical actor's health, armor, statuses, body parts and action points in a Unity UI
 * element, tinted by how the viewing faction relates to the actor. Init subscribes to stat,
 * status, faction and turn events on the actor's components and then draws every section once;
 * Done removes the same subscriptions. Most handlers only set bits in a dirty mask, and LateUpdate
 * redraws each marked section once and clears the mask, so many changes in one frame cost one
 * redraw. Setting DamagePrediction feeds predicted damage, pip count and hit chance into the
 * health bar. Visibility, selection, highlight and ownership reach an Animator as bool parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Entities;
using Base.Entities.Statuses;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View
{
    public class HealthbarUIActorElement : UIActorElement, IHealthbar
    {
        /// <summary>
        /// Each value is a distinct power of two, so handlers can combine sections with | and
        /// LateUpdate can test each one with HasFlag.
        /// </summary>
        [Flags]
        protected enum DirtyFlags
        {
            None = 0,
            Health = 1,
            Armor = 2,
            Statuses = 4,
            BodyParts = 8,
            ActionPoints = 16
        }

        [Header("Character info - Optional")]
        public ActorClassIconElement ActorClassIconElement;

        [Header("Colors")]
        public Color PlayerColor;

        public Color HostilesColor;

        public Color FriendliesColor;

        public Color NeutralsColor;

        public Color ResourceCratesColor;

        public Color StructuralTargetsColor;

        [Header("Health")]
        public ValueBarElement HealthBar;

        public Text HealthAmountText;

        [Header("Health - Optional")]
        public RectTransform FlashingSkull;

        public Image FlashingSkullImage;

        [Header("Armor")]
        public MaskValueBarElement ArmorBar;

        public Text ArmorAmountText;

        [Header("Behavior Settings")]
        public bool HideWhenHealthIsZero = true;

        [Header("Statuses - Optional")]
        public HealthbarStatusElement StatusElementPrefab;

        public RectTransform StatusesList;

        public RectTransform StatusesListAlwaysVisible;

        public TacActorHealthbarStatusPopups StatusPopups;

        [Header("Body parts - Optional")]
        public GameObject BodyPartsContainer;

        private DamagePrediction _damagePrediction;

        /// <summary>
        /// Anything that reads the prediction (UpdateHealth's skull, UpdateArmor's predicted
        /// change) picks it up on the next redraw, which the setter requests by marking health and
        /// armor dirty.
        /// </summary>
        public DamagePrediction DamagePrediction
        {
            protected get
            {
                return _damagePrediction;
            }
            set
            {
                // Clearing an already empty prediction returns early and leaves the bar alone; any
                // non-null assignment runs the full comparison, even if it is the same object.
                if (_damagePrediction == null && value == null)
                {
                    return;
                }
                _damagePrediction = value;
                IDamageDealer damageDealer = _damagePrediction?.DamageDealer;
                // With no weapon behind the prediction, charges are treated as unlimited and one
                // pip is predicted.
                int chargesLeft = int.MaxValue;
                int predictedPips = 1;
                Weapon weapon = null;
                if (damageDealer != null)
                {
                    weapon = damageDealer.TryGetWeapon();
                }
                if (weapon != null)
                {
                    chargesLeft = weapon.CommonItemData.CurrentCharges;
                    // Pips are shots per burst times projectiles per shot, e.g. 5 shots of 2
                    // projectiles give 10.
                    predictedPips = weapon.AutoFireShotsCount * weapon.ProjectilesPerShot;
                }
                // Pips are capped by remaining charges and never drop below 1: the 10 pips above
                // become 3 with 3 charges left, and 0 charges still gives 1.
                predictedPips = Mathf.Max(Mathf.Min(predictedPips, chargesLeft), 1);
                // A null prediction resolves to 0 damage and a hit chance of 1, which is what the
                // bar receives when the prediction is cleared.
                float predictedDamage = _damagePrediction?.HealthDamageMax ?? 0f;
                float hitChance = _damagePrediction?.HitChancePerBullet ?? 1f;
                // Values are compared with a 1e-5 tolerance so the bars are only marked dirty when
                // a shown value actually changes; armor is marked too because UpdateArmor reads
                // the prediction's armor damage.
                if (!Utl.Equals(HealthBar.PredictedValue, predictedDamage, 1e-05f) || HealthBar.PredictedPipsCount != predictedPips || !Utl.Equals(HealthBar.PredictedChance, hitChance, 1e-05f))
                {
                    _dirtyFlags |= DirtyFlags.Health | DirtyFlags.Armor;
                    HealthBar.PredictedValue = predictedDamage;
                    HealthBar.PredictedPipsCount = predictedPips;
                    HealthBar.PredictedChance = hitChance;
                }
            }
        }

        /// <summary>
        /// False whenever no popup component is assigned.
        /// </summary>
        public virtual bool ShowingNotifications
        {
            get
            {
                if (StatusPopups != null)
                {
                    return StatusPopups.ShowingNotifications;
                }
                return false;
            }
        }

        public Color MainColor
        {
            get
            {
                return GetMainColor();
            }
        }

        /// <summary>
        /// Fetched lazily in OnEnable; until then the Update* overrides skip the animator.
        /// </summary>
        protected Animator _animator;

        protected StatusStat _healthStat;

        protected StatusStat _armorStat;

        private StatusStat _enduranceStat;

        private StatusStat _actionPointsStat;

        /// <summary>
        /// Scales endurance max into the health bar length; set to 1 for actors that are not
        /// tactical.
        /// </summary>
        private float _enduranceToHealthMultiplier;

        private CharacterBodyState _bodyState;

        private StatusComponent _statusComponent;

        private TacticalActorViewBase _viewComponent;

        /// <summary>
        /// Built on the first UpdateBodyParts call and reused afterwards.
        /// </summary>
        private List<TacActorHealthbarBodyParts> _bodyPartsGroup;

        /// <summary>
        /// Set by event handlers and the DamagePrediction setter, consumed and cleared in
        /// LateUpdate.
        /// </summary>
        protected DirtyFlags _dirtyFlags;

        public override void Init(ActorComponent actor)
        {
            // Must run first because InitHealthbar reads base.Actor.
            base.Init(actor);
            InitHealthbar(actor);
        }

        protected virtual void InitHealthbar(ActorComponent actor)
        {
            // Actors that are not tactical get no faction or turn subscriptions, an empty class
            // icon set, and UpdateFaction is not called for them here.
            TacticalActorBase tacticalActorBase = actor as TacticalActorBase;
            if (tacticalActorBase != null)
            {
                if (ActorClassIconElement != null)
                {
                    ActorClassIconElement.SetClassIcons(tacticalActorBase.ClassViewElementDefs);
                }
                tacticalActorBase.FactionChangedEvent += OnFactionChanged;
                // Both the actor's own faction and the viewer's faction are watched, since the
                // color depends on the relation between the two.
                tacticalActorBase.TacticalLevel.View.ViewerFactionChangedEvent += OnFactionChanged;
                UpdateFaction();
                tacticalActorBase.TacticalLevel.NewTurnEvent += OnNewTurn;
            }
            else if (ActorClassIconElement != null)
            {
                ActorClassIconElement.SetClassIcons(new ViewElementDef[0]);
            }
            _viewComponent = base.Actor.GetComponent<TacticalActorViewBase>();
            _statusComponent = base.Actor.GetComponent<StatusComponent>();
            if (_statusComponent != null)
            {
                // Stats are looked up by name and may be missing; a missing stat stays null and
                // the update methods fall back to 0 or to the other stat.
                _healthStat = (StatusStat)_statusComponent.GetStat("Health", null);
                if (_healthStat != null)
                {
                    _healthStat.StatChangeEvent += OnHealthChanged;
                }
                _enduranceStat = (StatusStat)_statusComponent.GetStat("Endurance", null);
                if (_enduranceStat != null)
                {
                    // Endurance shares the health handler because its max sets the health bar
                    // length.
                    _enduranceStat.StatChangeEvent += OnHealthChanged;
                }
                _armorStat = (StatusStat)_statusComponent.GetStat("Armor", null);
                if (_armorStat != null)
                {
                    _armorStat.StatChangeEvent += OnArmorChanged;
                }
                _actionPointsStat = (StatusStat)_statusComponent.GetStat("ActionPoints", null);
                if (_actionPointsStat != null)
                {
                    _actionPointsStat.StatChangeEvent += OnActionPointsChanged;
                }
                _enduranceToHealthMultiplier = ((tacticalActorBase != null) ? tacticalActorBase.TacticalActorBaseDef.EnduranceToHealthMultiplier : 1f);
                _statusComponent.OnStatusApplied += OnStatusesChanged;
                _statusComponent.OnStatusUnapplied += OnStatusesChanged;
                _statusComponent.OnStatusesChanged += OnStatusesChanged;
            }
            _bodyState = base.Actor.GetComponent<CharacterBodyState>();
            if (_bodyState != null)
            {
                // Each health slot's armor and health stats are watched individually; both
                // handlers mark health, armor and body parts.
                ItemSlot[] healthSlots = _bodyState.GetHealthSlots().ToArray();
                foreach (ItemSlot itemSlot in healthSlots)
                {
                    itemSlot.GetArmor().StatChangeEvent += OnBodyPartArmorChanged;
                    itemSlot.GetHealth().StatChangeEvent += OnBodyPartHealthChanged;
                }
            }
            // Forces layout to be computed now, before the initial draw below.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            // Initial draw passes false so the starting value is not shown as a change, unlike the
            // LateUpdate path which passes true.
            UpdateHealth(false);
            UpdateArmor();
            UpdateActionPoints();
            UpdateStatuses();
            UpdateBodyParts();
        }

        /// <summary>
        /// Mirrors InitHealthbar subscription for subscription; the body slots are fetched again,
        /// so they must be the same slots as at Init for the handlers to come off.
        /// </summary>
        public override void Done()
        {
            base.Done();
            if (_healthStat != null)
            {
                _healthStat.StatChangeEvent -= OnHealthChanged;
            }
            if (_enduranceStat != null)
            {
                _enduranceStat.StatChangeEvent -= OnHealthChanged;
            }
            if (_armorStat != null)
            {
                _armorStat.StatChangeEvent -= OnArmorChanged;
            }
            if (_actionPointsStat != null)
            {
                _actionPointsStat.StatChangeEvent -= OnActionPointsChanged;
            }
            if (_statusComponent != null)
            {
                _statusComponent.OnStatusApplied -= OnStatusesChanged;
                _statusComponent.OnStatusUnapplied -= OnStatusesChanged;
                _statusComponent.OnStatusesChanged -= OnStatusesChanged;
            }
            // For actors that are not tactical the cast yields null, matching the fact that
            // nothing was subscribed for them.
            TacticalActorBase tacticalActorBase = Actor as TacticalActorBase;
            if (tacticalActorBase != null)
            {
                tacticalActorBase.FactionChangedEvent -= OnFactionChanged;
                tacticalActorBase.TacticalLevel.View.ViewerFactionChangedEvent -= OnFactionChanged;
                tacticalActorBase.TacticalLevel.NewTurnEvent -= OnNewTurn;
            }
            if (_bodyState != null)
            {
                ItemSlot[] healthSlots = _bodyState.GetHealthSlots().ToArray();
                foreach (ItemSlot itemSlot in healthSlots)
                {
                    itemSlot.GetArmor().StatChangeEvent -= OnBodyPartArmorChanged;
                    itemSlot.GetHealth().StatChangeEvent -= OnBodyPartHealthChanged;
                }
            }
        }

        public virtual void AddNotificationMessage(string messageId, Sprite icon = null, string text = null, int? val = null)
        {
            if (StatusPopups != null)
            {
                StatusPopups.AddStatusPopup(messageId, icon, text, val);
            }
        }

        /// <summary>
        /// Reapplies stored selection and highlight state, because the Update* overrides skip the
        /// animator while the object is inactive.
        /// </summary>
        private void OnEnable()
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
            _animator.SetBool("Selected", _selected);
            _animator.SetBool("Highlighted", _highlighted);
        }

        /// <summary>
        /// Health is ANDed into the requested visibility, and a missing health stat counts as 0, so
        /// such a bar stays hidden when HideWhenHealthIsZero is set.
        /// </summary>
        protected override void UpdateVisible(bool visible)
        {
            if (HideWhenHealthIsZero)
            {
                float currentHealth = _healthStat?.Value.EndValue ?? 0f;
                visible = visible && currentHealth > 0f;
            }
            if (_animator != null && base.gameObject.activeInHierarchy)
            {
                _animator.SetBool("Hidden", !visible);
            }
        }

        protected override void UpdateSelected(bool selected)
        {
            base.UpdateSelected(selected);
            Animator componentAnimator = GetComponent<Animator>();
            // The delegate re-checks that the object is active when it finally runs, since on
            // deselect it may run later.
            Action applySelected = delegate
            {
                if (componentAnimator != null && base.gameObject.activeInHierarchy)
                {
                    componentAnimator.SetBool("Selected", _selected);
                }
            };
            // On deselect the Selected parameter waits until the status popups have cleared, so
            // pending notifications are not cut off; on select it is applied at once.
            if (!selected)
            {
                if (StatusPopups != null)
                {
                    StatusPopups.WaitForClear(applySelected);
                }
                else
                {
                    applySelected();
                }
                ResetMoveToForeground();
            }
            else
            {
                applySelected();
                MoveToForeground();
            }
        }

        protected override void UpdateHighlighted(bool highlighted)
        {
            base.UpdateHighlighted(highlighted);
            if (_animator != null && base.gameObject.activeInHierarchy)
            {
                _animator.SetBool("Highlighted", highlighted);
            }
        }

        protected override void UpdateViewerOwned(bool viewerOwned)
        {
            base.UpdateViewerOwned(viewerOwned);
            if (_animator != null && base.gameObject.activeInHierarchy)
            {
                _animator.SetBool("ViewerOwned", viewerOwned);
            }
        }

        /// <summary>
        /// Sets the tracker's sort priority to -1; ResetMoveToForeground returns it to 0.
        /// </summary>
        protected void MoveToForeground()
        {
            UIObjectTracker.SortPriority = -1;
        }

        protected void ResetMoveToForeground()
        {
            UIObjectTracker.SortPriority = 0;
        }

        public override void SetUITrackerVisible(bool visible)
        {
            TacticalActorBase tacticalActorBase = Actor as TacticalActorBase;
            // Tactical actors not revealed to the viewer stay hidden whatever is requested; other
            // actors follow the request.
            visible = visible && (tacticalActorBase == null || tacticalActorBase.IsRevealedToViewer);
            SetVisible(visible);
        }

        /// <summary>
        /// Only marks the section; the redraw happens once in LateUpdate.
        /// </summary>
        private void OnHealthChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
        {
            _dirtyFlags |= DirtyFlags.Health;
        }

        protected virtual void UpdateHealth(bool showChangeOnHealthbar)
        {
            // Bar length is endurance max times the multiplier, else health max, else 0: endurance
            // max 20 with multiplier 5 gives 100.
            float barLength = (_enduranceStat?.Max.EndValue * _enduranceToHealthMultiplier) ?? (_healthStat?.Max.EndValue ?? 0f);
            // The limit is health max clamped to the bar length, so health max 120 on a 100 bar
            // gives 100, and 80 stays 80 with the rest of the bar beyond the limit.
            float healthLimit = Global.ClampHigh(_healthStat?.Max.EndValue ?? 0f, barLength);
            // Current health is clamped to the limit, and the text rounds up, so 59.2 shows as 60.
            float currentHealth = Global.ClampHigh(_healthStat?.Value.EndValue ?? 0f, healthLimit);
            HealthBar.MaxValue = barLength;
            HealthBar.LimitValue = healthLimit;
            HealthBar.CurrentValue = currentHealth;
            HealthBar.UpdateValue(showChangeOnHealthbar);
            HealthAmountText.text = Mathf.CeilToInt(currentHealth).ToString();
            if (!(FlashingSkull == null))
            {
                if (DamagePrediction != null)
                {
                    // The skull shows when the prediction's average health damage reaches the
                    // remaining health, e.g. 30 average against 25 health.
                    FlashingSkull.gameObject.SetActive(DamagePrediction.AverageHealthDamage >= currentHealth);
                }
                else
                {
                    FlashingSkull.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Runs every frame so the skull and the armor prediction pulse in step with the health
        /// bar's flashing.
        /// </summary>
        private void Update()
        {
            if (FlashingSkull != null && FlashingSkull.gameObject.activeSelf)
            {
                Color skullColor = FlashingSkullImage.color;
                // Alpha is the inverse of the flash value: a flashing value of 0.3 gives alpha
                // 0.7.
                skullColor.a = 1f - HealthBar.FlashingValue;
                FlashingSkullImage.color = skullColor;
            }
            // ArmorBar and its prediction object are used without a null check, so both must be
            // assigned.
            if (ArmorBar.BarPrediction.gameObject.activeSelf)
            {
                ArmorBar.FlashingValue = HealthBar.FlashingValue;
            }
        }

        /// <summary>
        /// Sections redraw in a fixed order and the mask is cleared only after all of them have
        /// run.
        /// </summary>
        private void LateUpdate()
        {
            if (_dirtyFlags.HasFlag(DirtyFlags.Health))
            {
                UpdateHealth(true);
            }
            if (_dirtyFlags.HasFlag(DirtyFlags.Armor))
            {
                UpdateArmor();
            }
            if (_dirtyFlags.HasFlag(DirtyFlags.Statuses))
            {
                UpdateStatuses();
            }
            if (_dirtyFlags.HasFlag(DirtyFlags.BodyParts))
            {
                UpdateBodyParts();
            }
            if (_dirtyFlags.HasFlag(DirtyFlags.ActionPoints))
            {
                UpdateActionPoints();
            }
            _dirtyFlags = DirtyFlags.None;
        }

        /// <summary>
        /// Faction changes redraw immediately rather than through the dirty mask, passing
        /// newFaction as the faction checked in UpdateActionPoints.
        /// </summary>
        private void OnFactionChanged(TacticalFaction oldFaction, TacticalFaction newFaction)
        {
            UpdateFaction();
            UpdateActionPoints(newFaction);
        }

        /// <summary>
        /// Structural targets are checked before factions: resource crates by their tag, all others
        /// get the structural color.
        /// </summary>
        private Color GetMainColor()
        {
            TacticalActorBase tacticalActorBase = Actor as TacticalActorBase;
            if (tacticalActorBase != null)
            {
                if (tacticalActorBase is StructuralTarget)
                {
                    if (tacticalActorBase.HasGameTag(CommonHelpers.GetSharedGameTags().ResourceCrateTag))
                    {
                        return ResourceCratesColor;
                    }
                    return StructuralTargetsColor;
                }
                TacticalFaction tacticalFaction = tacticalActorBase.TacticalFaction;
                TacticalFaction viewerFaction = tacticalActorBase.TacticalLevel.View.ViewerFaction;
                // The actor's own faction matching the viewer's gives the player color; otherwise
                // the relation is taken from the viewer's side.
                if (tacticalFaction == viewerFaction)
                {
                    return PlayerColor;
                }
                FactionRelation relationTo = viewerFaction.GetRelationTo(tacticalFaction);
                if (relationTo == FactionRelation.Enemy)
                {
                    return HostilesColor;
                }
                if (relationTo == FactionRelation.Friend)
                {
                    return FriendliesColor;
                }
                if (relationTo == FactionRelation.Neutral)
                {
                    return NeutralsColor;
                }
            }
            // Any other relation, or an actor that is not tactical, yields Color.clear, which is
            // fully transparent.
            return Color.clear;
        }

        protected void UpdateFaction()
        {
            Color mainColor = GetMainColor();
            HealthBar.SetMainColor(mainColor);
        }

        /// <summary>
        /// Adapts the status events, which carry a Status, to the parameterless handler.
        /// </summary>
        private void OnStatusesChanged(Status status)
        {
            OnStatusesChanged();
        }

        private void OnStatusesChanged()
        {
            _dirtyFlags |= DirtyFlags.Statuses;
        }

        /// <summary>
        /// Needs the view component and both containers; without them the status lists are left as
        /// they are.
        /// </summary>
        protected virtual void UpdateStatuses()
        {
            if (!(_viewComponent == null))
            {
                if (!(StatusesList == null) && !(StatusesListAlwaysVisible == null))
                {
                    List<TacticalActorViewBase.StatusInfo> statuses = _viewComponent.GetStatuses(true);
                    // Statuses are split by their healthbar visibility setting; statuses with any
                    // other setting are shown in neither list.
                    List<TacticalActorViewBase.StatusInfo> selectedOnlyShownStatuses = statuses.Where((TacticalActorViewBase.StatusInfo s) => s.Def.VisibleOnHealthbar == TacStatusDef.HealthBarVisibility.VisibleWhenSelected).ToList();
                    List<TacticalActorViewBase.StatusInfo> alwaysShownStatuses = statuses.Where((TacticalActorViewBase.StatusInfo s) => s.Def.VisibleOnHealthbar == TacStatusDef.HealthBarVisibility.AlwaysVisible).ToList();
                    int statusIndex = 0;
                    // The callback reads the status at statusIndex and advances it, so it relies
                    // on one call per instance in list order; the index is reset to 0 before the
                    // second list.
                    UIUtil.EnsureActiveComponentsInContainer(StatusesList, StatusElementPrefab, selectedOnlyShownStatuses.Count, delegate (HealthbarStatusElement instance)
                    {
                        instance.SetStatus(selectedOnlyShownStatuses[statusIndex].Def, selectedOnlyShownStatuses[statusIndex].Value, selectedOnlyShownStatuses[statusIndex].Limit);
                        statusIndex++;
                    });
                    statusIndex = 0;
                    UIUtil.EnsureActiveComponentsInContainer(StatusesListAlwaysVisible, StatusElementPrefab, alwaysShownStatuses.Count, delegate (HealthbarStatusElement instance)
                    {
                        instance.SetStatus(alwaysShownStatuses[statusIndex].Def, alwaysShownStatuses[statusIndex].Value, alwaysShownStatuses[statusIndex].Limit);
                        statusIndex++;
                    });
                    LayoutRebuilder.ForceRebuildLayoutImmediate(StatusesList);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(StatusesListAlwaysVisible);
                }
            }
        }

        /// <summary>
        /// Body slots take precedence over the single armor stat; with neither, both outputs stay
        /// 0.
        /// </summary>
        private void GetAverageArmor(out float averageArmor, out float maxArmor)
        {
            averageArmor = (maxArmor = 0f);
            if (_bodyState != null)
            {
                int armoredParts = 0;
                ItemSlot[] healthSlots = _bodyState.GetHealthSlots().ToArray();
                foreach (ItemSlot itemSlot in healthSlots)
                {
                    StatusStat armor = itemSlot.GetArmor();
                    // Only parts with nonzero armor count: parts at 20/30, 10/20 and 0/40 give an
                    // average of 15 and a max of 25, ignoring the unarmored part.
                    if (!Utl.IsZero(armor.Value.EndValue, 1e-05f))
                    {
                        averageArmor += (float)armor.Value;
                        maxArmor += (float)armor.Max;
                        armoredParts++;
                    }
                }
                // With no armored parts both sums stay 0 and the division is skipped.
                if (armoredParts > 0)
                {
                    maxArmor /= armoredParts;
                    averageArmor /= armoredParts;
                }
                // Keeps the average from exceeding the max shown on the bar.
                averageArmor = Global.ClampHigh(averageArmor, maxArmor);
            }
            else if (_armorStat != null)
            {
                averageArmor = (float)_armorStat.Value;
                maxArmor = (float)_armorStat.Max;
            }
        }

        /// <summary>
        /// Draws the averaged armor, with the predicted armor loss taken from the current
        /// prediction or 0 when there is none.
        /// </summary>
        protected virtual void UpdateArmor()
        {
            float averageArmor;
            float maxArmor;
            GetAverageArmor(out averageArmor, out maxArmor);
            ArmorBar.MaxValue = maxArmor;
            ArmorBar.CurrentValue = averageArmor;
            ArmorBar.PredictedChange = DamagePrediction?.AverageArmorDamage ?? 0f;
            ArmorBar.UpdateValue();
            // Uses Unity's implicit bool check, so the text is optional.
            if (ArmorAmountText)
            {
                ArmorAmountText.text = Mathf.CeilToInt(averageArmor).ToString();
            }
        }

        private void OnArmorChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
        {
            _dirtyFlags |= DirtyFlags.Armor;
        }

        /// <summary>
        /// Needs both the body state and the container; otherwise nothing is drawn.
        /// </summary>
        protected virtual void UpdateBodyParts()
        {
            if (!(_bodyState == null) && !(BodyPartsContainer == null))
            {
                if (_bodyPartsGroup == null)
                {
                    // Includes inactive children so every layout variant is found once and cached.
                    _bodyPartsGroup = BodyPartsContainer.GetComponentsInChildren<TacActorHealthbarBodyParts>(true).ToList();
                }
                // Picks the layout whose addons manager def matches the actor's body state; if
                // none matches, no body parts are updated.
                TacActorHealthbarBodyParts bodyParts = _bodyPartsGroup.FirstOrDefault((TacActorHealthbarBodyParts bpp) => bpp.CharacterAddonsManagerDef == _bodyState.CharacterAddonsManagerDef);
                if (bodyParts != null)
                {
                    bodyParts.SetBodyParts(_bodyState.GetHealthSlots());
                }
            }
        }

        /// <summary>
        /// A body part change also affects the averaged armor and the health display, so all three
        /// sections are redrawn.
        /// </summary>
        private void OnBodyPartHealthChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
        {
            _dirtyFlags |= DirtyFlags.Health | DirtyFlags.Armor | DirtyFlags.BodyParts;
        }

        private void OnBodyPartArmorChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
        {
            _dirtyFlags |= DirtyFlags.Health | DirtyFlags.Armor | DirtyFlags.BodyParts;
        }

        private void OnActionPointsChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
        {
            _dirtyFlags |= DirtyFlags.ActionPoints;
        }

        /// <summary>
        /// Redraws at once with the faction whose turn begins.
        /// </summary>
        private void OnNewTurn(TacticalFaction prevFaction, TacticalFaction nextFaction)
        {
            UpdateActionPoints(nextFaction);
        }

        /// <summary>
        /// Shows action points only for a player-controlled TacticalActor during its own faction's
        /// turn.
        /// </summary>
        protected virtual void UpdateActionPoints(TacticalFaction currentFaction = null)
        {
            UIActionPoints actionPoints = GetComponentInChildren<UIActionPoints>();
            if (actionPoints == null)
            {
                return;
            }
            // Visuals are cleared first, so in every other case the points end up hidden.
            actionPoints.ClearVisuals();
            TacticalActor tacticalActor = Actor as TacticalActor;
            if (tacticalActor == null)
            {
                return;
            }
            if (currentFaction == null)
            {
                // With no faction given, the level's current faction is used.
                currentFaction = tacticalActor.TacticalLevel.CurrentFaction;
            }
            if ((object)currentFaction == tacticalActor.TacticalFaction && tacticalActor.TacticalFaction.IsControlledByPlayer)
            {
                actionPoints.SetActionPoints(tacticalActor, -1f);
            }
        }
    }
}
