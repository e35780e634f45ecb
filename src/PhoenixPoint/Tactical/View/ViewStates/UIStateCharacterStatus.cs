/*
 * Shows a status screen for one tactical actor. On entry it switches the main UI layer and input
 * to "CharacterStatus", hooks the module's close event, fills the module with a CharacterData
 * snapshot and plays the window-show sound. SetData gathers whole-character statuses, passive then
 * active abilities that pass AbilityFilter, per-body-part health, armour, bleed and slot-targeted
 * statuses, and the hit, will and action point bars from the three helpers. Closing returns to the
 * previous state, and ExitState removes the close handler that EnterState added, so later entries
 * don't add it twice.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public class UIStateCharacterStatus : TacticalViewState
    {
        /// <summary>
        /// Actor fixed at construction, so each instance of this state always shows the same
        /// character.
        /// </summary>
        private readonly TacticalActor _character;

        private UIModuleCharacterStatus CharacterStatusModule => Context.View.TacticalModules.CharacterStatusModule;

        public UIStateCharacterStatus(TacticalActor character)
        {
            _character = character;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("CharacterStatus");
            Context.View.SetInputState("CharacterStatus");
            CharacterStatusModule.SetInput(Context.Input);
            CharacterStatusModule.OnClose += OnClose;
            // SetData is only called here, so the screen shows values as they were on entry and
            // does not refresh while open.
            SetData(_character);
            var @event = Context.LevelController.SharedData.SharedSoundEvents.AnyWindowShow;
            Context.Eventus.PlayEventDirect(@event, CharacterStatusModule.gameObject);
        }

        protected override void ExitState()
        {
            CharacterStatusModule.OnClose -= OnClose;
        }

        /// <summary>
        /// Passed to GetAbilitiesInfo for both ability types; keeps an ability only when its view
        /// definition sets ShowInStatusScreen.
        /// </summary>
        static bool AbilityFilter(TacticalAbility ability)
        {
            return ability.TacticalAbilityDef.ViewElementDef.ShowInStatusScreen;
        }

        private void SetData(TacticalActor character)
        {
            // Whole-character statuses are read with argument true; the per-body-part list below
            // reads them with false. Only this list copies the definition's Color.
            var statusInfos = character.TacticalActorView.GetStatuses(true);
            List<UIModuleCharacterStatus.CharacterData.StatusData> statuses = statusInfos.Select(st => new UIModuleCharacterStatus.CharacterData.StatusData
            {
                Name = st.Def.Visuals.DisplayName1,
                Description = st.Def.Visuals.Description,
                Icon = st.Def.Visuals.SmallIcon,
                Color = st.Def.Visuals.Color,
                Value = st.Value

            }).ToList();

            // Passive abilities come first and active ones are appended, so the list the module
            // receives keeps that order.
            var abilities = character.TacticalActorView.GetAbilitiesInfo(TacticalActorViewBase.AbilityTypes.Passive, AbilityFilter);
            abilities.AddRange(character.TacticalActorView.GetAbilitiesInfo(TacticalActorViewBase.AbilityTypes.Active, AbilityFilter));

            // EquipmentName stays null for abilities with no SourceDef.
            var abilityData = abilities.Select(ab => new UIModuleCharacterStatus.CharacterData.AbilityData
            {
                Name = ab.Def.ViewElementDef.DisplayName1,
                LocalizedDescription = ab.LocalizedDescription,
                EquipmentName = ab.SourceDef != null ? ab.SourceDef.GetDisplayName() : null,
                Icon = ab.Def.ViewElementDef.SmallIcon
            }).ToList();

            var characterBodyState = character.GetComponent<CharacterBodyState>();
            var bodyPartData = new List<UIModuleCharacterStatus.CharacterData.BodyPartData>();

            // The cast gives null when the zero-health status is not a TacEffectStatusDef, and
            // then bleeding is false.
            var zeroHealthEffect = character.TacticalActorDef.ZeroBodyPartHealthStatus as TacEffectStatusDef;
            // Only statuses aimed at at least one slot are kept; each body part then picks those
            // naming its own slot.
            var bodyPartStatusInfos = character.TacticalActorView.GetStatuses(false).Where(st => st.TargetSlots.Count > 0).ToList();
            // True only when the zero-health status has a damage effect and at least one slot
            // status uses that same definition.
            bool bleeding = zeroHealthEffect != null && zeroHealthEffect.GetDamageEffectDef() != null
                            && bodyPartStatusInfos.Any(st => st.Def == zeroHealthEffect);

            foreach (ItemSlot slot in characterBodyState.GetHealthSlots())
            {
                var bpData = new UIModuleCharacterStatus.CharacterData.BodyPartData
                {
                    Name = slot.ItemSlotDef.DisplayName,
                    Disabled = slot.Enabled == false,
                };

                var hp = slot.GetHealth();
                // Limit equals Max for body parts, so unlike GetHitPoints there is no capped
                // segment.
                bpData.HitPoints = new UIModuleCharacterStatus.CharacterData.ValueBarData { Max = hp.Max, Limit = hp.Max, Current = hp.Value };
                var armour = slot.GetArmor();
                bpData.Armour = new UIModuleCharacterStatus.CharacterData.ValueBarData { Max = armour.Max, Limit = armour.Max, Current = armour.Value };

                // Sums BleedValue over the slot's direct items (argument true); a slot with no
                // items gets 0.
                bpData.BleedValue = slot.GetAllDirectItems(true).Sum(item => item.BodyPartAspect.BleedValue);

                // A status naming several slots appears under each of them. On a disabled part
                // while bleeding, the zero-health status shows the part's summed bleed, e.g. 3,
                // instead of its own value.
                bpData.Statuses = bodyPartStatusInfos
                    .Where(st => st.TargetSlots.Any(t => t == slot.GetSlotName()))
                    .Select(st => new UIModuleCharacterStatus.CharacterData.StatusData
                    {
                        Name = st.Def.Visuals.DisplayName1,
                        Description = st.Def.Visuals.Description,
                        Icon = st.Def.Visuals.SmallIcon,
                        Value = bpData.Disabled && bleeding && st.Def == zeroHealthEffect ? bpData.BleedValue : st.Value
                    })
                    .ToList();
                bodyPartData.Add(bpData);
            }
            // Only armour items that implement ICommonItem reach the module.
            var armourItems = characterBodyState.GetArmourItems().OfType<ICommonItem>().ToList();

            // Level falls back to 0 with no LevelProgression; accuracy and stealth are scaled to
            // percent, e.g. 0.65 becomes 65.
            CharacterStatusModule.SetData(new UIModuleCharacterStatus.CharacterData
            {
                Name = character.DisplayName,
                Class = character.ClassViewElementDefs,
                Level = character.LevelProgression?.Level ?? 0,
                HitPoints = GetHitPoints(character),
                WillPoints = GetWillPoints(character),
                ActionPoints = GetActionPoints(character),
                Statuses = statuses,
                Perception = character.CharacterStats.Perception.Value,
                AccuracyPerc = character.CharacterStats.Accuracy.Value * 100,
                StealthPerc = character.CharacterStats.Stealth.Value * 100,
                Armour = armourItems,
                Equipment = character.Equipments.Equipments.ToList<ICommonItem>(),
                BodyParts = bodyPartData,
                Abilities = abilityData,
                Tags = character.GameTags
            });
        }

        /// <summary>
        /// Max is endurance max times the multiplier, or health max if there is no endurance stat,
        /// or 0. Limit is health max capped at Max, and Current is health capped at Limit. Example:
        /// endurance 20, multiplier 10, health max 180, health 190 gives Max 200, Limit 180,
        /// Current 180.
        /// </summary>
        UIModuleCharacterStatus.CharacterData.ValueBarData GetHitPoints(TacticalActor character)
        {
            var enduranceStat = character.CharacterStats.Endurance;
            var multiplier = character.TacticalActorBaseDef.EnduranceToHealthMultiplier;
            var healthStat = character.CharacterStats.Health;

            // If enduranceStat is null the whole product is null, so ?? moves on to the health
            // stat.
            float max = enduranceStat?.Max.EndValue * multiplier ?? healthStat?.Max.EndValue ?? 0;
            float limit = (healthStat?.Max.EndValue ?? 0).ClampHigh(max);
            float current = (healthStat?.Value.EndValue ?? 0).ClampHigh(limit);

            return new UIModuleCharacterStatus.CharacterData.ValueBarData
            {
                Max = max,
                Limit = limit,
                Current = current,
                Overcharge = 0
            };
        }

        /// <summary>
        /// Max comes from Willpower and Limit from WillPoints. When will points exceed their max,
        /// Current is held at that max and Overcharge carries the full value: max 12, value 15
        /// gives Current 12, Overcharge 15.
        /// </summary>
        UIModuleCharacterStatus.CharacterData.ValueBarData GetWillPoints(TacticalActor character)
        {
            var wpStat = character.CharacterStats.WillPoints;
            var willStat = character.CharacterStats.Willpower;

            float wp = wpStat.Value;
            bool overcharged = wp > wpStat.Max;

            return new UIModuleCharacterStatus.CharacterData.ValueBarData
            {
                Max = willStat.Max,
                Limit = wpStat.Max,
                Current = overcharged ? wpStat.Max : wp,
                Overcharge = overcharged ? wp : 0
            };
        }

        /// <summary>
        /// Filled only on the actor's own faction's turn, with Current taken from MaxMoveRange.
        /// Otherwise only Max is set, to -1, and the other fields keep their defaults.
        /// </summary>
        UIModuleCharacterStatus.CharacterData.ValueBarData GetActionPoints(TacticalActor character)
        {
            if (character.TacticalLevel.CurrentFaction == character.TacticalFaction)
            {
                return new UIModuleCharacterStatus.CharacterData.ValueBarData
                {
                    Max = character.MaxActionPoints,
                    Limit = character.MaxActionPoints,
                    Current = character.MaxMoveRange,
                    Overcharge = 0
                };
            }
            else
            {
                return new UIModuleCharacterStatus.CharacterData.ValueBarData { Max = -1 };
            }
        }

        /// <summary>
        /// Raised by the module's OnClose event; leaving the state then runs ExitState, which
        /// unhooks this handler.
        /// </summary>
        private void OnClose()
        {
            SwitchToPreviousState();
        }
    }
}
