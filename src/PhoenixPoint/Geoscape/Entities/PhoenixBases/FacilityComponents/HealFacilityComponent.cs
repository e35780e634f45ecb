/*
 * Computes a facility's per-call health and stamina healing from a def's base values, installed AI
 * cores and assigned workers, and applies it to soldiers in user slots. On initialization the
 * component finds the sibling AI core and soldier slot components on the same facility, subscribes
 * to their change events, and computes output once; later AI core changes or worker slot changes
 * trigger a recompute. HealAssignedSoldiers is the action step: it reads the cached outputs, so
 * UpdateOutput must have run first, and it releases soldiers that are done healing.
 */
using Base.Defs;
using Base.Serialization.General;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    [CreateAssetMenu(fileName = "HealFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/HealFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class HealFacilityComponentDef : GeoFacilityComponentDef
    {
        /// <summary>
        /// These flags are exposed through HealMutog and HealSoldier; nothing in this file reads
        /// them to filter who is healed.
        /// </summary>
        public bool HealMutog;
        public bool HealSoldier;

        [Header("Base heal")]
        public float BaseHeal;
        public float BaseStaminaHeal;

        [Header("Per AI core heal")]
        public float AILevel1Heal;
        public float AILevel2Heal;
        public float AILevel3Heal;

        [Header("Per AI core stamina recovery")]
        public float AILevel1StaminaHeal;
        public float AILevel2StaminaHeal;
        public float AILevel3StaminaHeal;

        /// <summary>
        /// Each active worker adds its modifier to a multiplier that starts at 1, so two workers at
        /// 0.5 give 2.0.
        /// </summary>
        [Header("Per worker modifications")]
        public float WorkerHealtMod;
        public float WorkerStaminaMod;

        public override bool IsProductionComponent => true;

        public override GeoFacilityComponent InstanciateComponent()
        {
            return new HealFacilityComponent(this);
        }
    }

    [SerializeType]
    public class HealFacilityComponent : GeoFacilityComponent
    {
        public HealFacilityComponentDef Def { get { return GetDef<HealFacilityComponentDef>(); } }

        public float HealOutput { get; private set; }

        public float StaminaHealOutput { get; private set; }

        public bool HealMutog { get { return Def.HealMutog; } }

        public bool HealSoldier { get { return Def.HealSoldier; } }

        /// <summary>
        /// Scratch list reused across calls to HealAssignedSoldiers; it is filled during the
        /// healing loop and cleared before the method returns, so it is empty between calls.
        /// </summary>
        private List<GeoCharacter> _readySoldiers = new List<GeoCharacter>();

        private AICoreFacilityComponent _aiCoreComponent;
        private UseSoldiersFacilityComponent _useSoldiersComponent;

        public HealFacilityComponent(HealFacilityComponentDef def)
            : base(def)
        {
        }

        private HealFacilityComponent() { }

        protected override void OnInitialized()
        {
            // Sibling components are optional; when one is missing its contribution is skipped in
            // UpdateOutput, and HealAssignedSoldiers does nothing without the soldier component.
            _aiCoreComponent = this.Context.Facility.GetComponent<AICoreFacilityComponent>();
            if (_aiCoreComponent != null)
            {
                _aiCoreComponent.OnSlotChanged += AICoreSlotChanged;
            }

            _useSoldiersComponent = this.Context.Facility.GetComponent<UseSoldiersFacilityComponent>();
            if (_useSoldiersComponent != null)
            {
                _useSoldiersComponent.OnSoldierSlotChanged += SoldierSlotChanged;
            }

            // Runs after both lookups so the first computed output already includes installed
            // cores and workers.
            this.UpdateOutput();
        }

        public void HealAssignedSoldiers()
        {
            if (_useSoldiersComponent == null)
                return;

            // Only User-slot soldiers are healed; Worker-slot soldiers only raise the multipliers
            // in UpdateOutput.
            foreach (var unit in _useSoldiersComponent.GetActiveSoldiers(UseSoldiersFacilityComponent.SlotType.User))
            {
                if (this.HealOutput > 0)
                    unit.Heal(this.HealOutput);

                if (this.StaminaHealOutput > 0)
                    unit.Fatigue.Stamina.AddRestrictedToMax(this.StaminaHealOutput);

                // A soldier is queued for release when the slot component reports it unavailable
                // for User assignment, or when stamina healing is active and stamina exactly
                // equals its max after this call's top-up; with StaminaHealOutput at 0, a
                // full-stamina soldier stays assigned.
                if (!this._useSoldiersComponent.IsCharacterAvailableForAssignment(unit, UseSoldiersFacilityComponent.SlotType.User))
                {
                    _readySoldiers.Add(unit);
                }
                else if (this.StaminaHealOutput > 0 && (float)unit.Fatigue.Stamina == unit.Fatigue.Stamina.Max)
                {
                    _readySoldiers.Add(unit);
                }
            }

            // Release is deferred until the loop ends so UnassignSoldier never runs while the
            // GetActiveSoldiers result is being enumerated.
            if (_readySoldiers.Count > 0)
            {
                foreach (var unit in _readySoldiers)
                {
                    _useSoldiersComponent.UnassignSoldier(unit, UseSoldiersFacilityComponent.SlotChangeSource.Facility);
                }

                _readySoldiers.Clear();
            }
        }

        private void AICoreSlotChanged(AICoreFacilityComponent component, int slotIndex, Common.Core.AICoreType oldValue, Common.Core.AICoreType newValue)
        {
            this.UpdateOutput();
        }

        /// <summary>
        /// User-slot changes do not affect output, so only Worker-slot changes trigger a recompute.
        /// </summary>
        private void SoldierSlotChanged(UseSoldiersFacilityComponent component, UseSoldiersFacilityComponent.SoldierSlotChangedContext context)
        {
            if (context.Type == UseSoldiersFacilityComponent.SlotType.Worker)
            {
                this.UpdateOutput();
            }
        }

        /// <summary>
        /// Rebuilds both outputs from scratch each call so repeated calls never accumulate; the
        /// base values seed HealOutput and StaminaHealOutput only until they are overwritten at the
        /// end.
        /// </summary>
        public override void UpdateOutput()
        {
            this.HealOutput = Def.BaseHeal;
            this.StaminaHealOutput = Def.BaseStaminaHeal;

            float aiAdditions = 0f;
            float aiStaminaAdditions = 0f;
            if (this._aiCoreComponent != null)
            {
                foreach (var item in _aiCoreComponent.ActiveSlots)
                {
                    // Slot values other than the three levels match no case and add nothing.
                    switch (item)
                    {
                        case Common.Core.AICoreType.Level1:
                            {
                                aiAdditions += Def.AILevel1Heal;
                                aiStaminaAdditions += Def.AILevel1StaminaHeal;
                                break;
                            }
                        case Common.Core.AICoreType.Level2:
                            {
                                aiAdditions += Def.AILevel2Heal;
                                aiStaminaAdditions += Def.AILevel2StaminaHeal;
                                break;
                            }
                        case Common.Core.AICoreType.Level3:
                            {
                                aiAdditions += Def.AILevel3Heal;
                                aiStaminaAdditions += Def.AILevel3StaminaHeal;
                                break;
                            }
                    }
                }
            }

            float workerHealMod = 1f;
            float workerStaminaMod = 1f;
            if (this._useSoldiersComponent != null)
            {
                foreach (GeoCharacter unit in this._useSoldiersComponent.GetActiveSoldiers(UseSoldiersFacilityComponent.SlotType.Worker))
                {
                    workerHealMod += Def.WorkerHealtMod;
                    workerStaminaMod += Def.WorkerStaminaMod;
                }
            }

            // Example: BaseHeal 10, two Level1 cores at 5 each and two workers at 0.5 each pass
            // (10, 10, 2.0) to the base modifier step; the result is cast to int, which drops any
            // fraction.
            this.HealOutput = (int)base.GetValueAfterAppliedModifiers(this.HealOutput, aiAdditions, workerHealMod);
            this.StaminaHealOutput = (int)base.GetValueAfterAppliedModifiers(this.StaminaHealOutput, aiStaminaAdditions, workerStaminaMod);

            base.UpdateOutput();
        }
    }
}
