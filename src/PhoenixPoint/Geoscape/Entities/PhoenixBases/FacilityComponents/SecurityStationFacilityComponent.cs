/*
 * Turns a security station's def settings into an attack detection interval, starting from base
 * hours, adding hours for each installed AI core and scaling by assigned workers. On
 * initialization the component links the sibling AI core and soldier slot components, subscribes
 * to their change events and computes the interval once; later core or worker changes recompute it
 * through the same private method that UpdateOutput uses.
 */
using Base.Defs;
using Base.Serialization.General;
using System;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    [CreateAssetMenu(fileName = "SecurityStationFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/SecurityStationFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class SecurityStationFacilityComponentDef : GeoFacilityComponentDef
    {
        /// <summary>
        /// All hour values are ints but are summed as floats before the base modifier step.
        /// </summary>
        [Header("Attack Detection")]
        public int BaseDetectionHours;
        public int AILevel1DetectionHours;
        public int AILevel2DetectionHours;
        public int AILevel3DetectionHours;
        /// <summary>
        /// Each active worker adds this to a multiplier that starts at 1.
        /// </summary>
        public float WorkerDetectionMod;

        public override GeoFacilityComponent InstanciateComponent()
        {
            return new SecurityStationFacilityComponent(this);
        }
    }

    [SerializeType]
    public class SecurityStationFacilityComponent : GeoFacilityComponent
    {
        public SecurityStationFacilityComponentDef Def { get { return GetDef<SecurityStationFacilityComponentDef>(); } }

        /// <summary>
        /// Holds the last interval computed by UpdateDetectionInterval, as a TimeUnit built from
        /// hours.
        /// </summary>
        public Base.Core.TimeUnit AttackDetectionInterval;

        private AICoreFacilityComponent _aiCoreComponent;
        private UseSoldiersFacilityComponent _useSoldiersComponent;

        public SecurityStationFacilityComponent(SecurityStationFacilityComponentDef def) : base(def)
        {
        }

        /// <summary>
        /// Recomputes the interval, then lets the base class finish its update; the event handlers
        /// call UpdateDetectionInterval directly instead.
        /// </summary>
        public override void UpdateOutput()
        {
            UpdateDetectionInterval();

            base.UpdateOutput();
        }

        private SecurityStationFacilityComponent() { }

        protected override void OnInitialized()
        {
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
            UpdateDetectionInterval();
        }

        private void AICoreSlotChanged(AICoreFacilityComponent component, int slotIndex, Common.Core.AICoreType oldValue, Common.Core.AICoreType newValue)
        {
            this.UpdateDetectionInterval();
        }

        private void SoldierSlotChanged(UseSoldiersFacilityComponent component, UseSoldiersFacilityComponent.SoldierSlotChangedContext context)
        {
            // User-slot changes leave the interval unchanged, so only Worker-slot changes
            // recompute it.
            if (context.Type == UseSoldiersFacilityComponent.SlotType.Worker)
            {
                this.UpdateDetectionInterval();
            }
        }

        /// <summary>
        /// Builds the interval from scratch each call, so repeated calls never accumulate.
        /// </summary>
        private void UpdateDetectionInterval()
        {
            float aiAdditions = 0f;
            if (this._aiCoreComponent != null)
            {
                foreach (var item in _aiCoreComponent.ActiveSlots)
                {
                    // Slot values other than the three levels add no hours.
                    switch (item)
                    {
                        case Common.Core.AICoreType.Level1:
                            {
                                aiAdditions += Def.AILevel1DetectionHours;
                                break;
                            }
                        case Common.Core.AICoreType.Level2:
                            {
                                aiAdditions += Def.AILevel2DetectionHours;
                                break;
                            }
                        case Common.Core.AICoreType.Level3:
                            {
                                aiAdditions += Def.AILevel3DetectionHours;
                                break;
                            }
                    }
                }
            }

            float workerModifier = 1;
            if (this._useSoldiersComponent != null)
            {
                foreach (GeoCharacter unit in this._useSoldiersComponent.GetActiveSoldiers(UseSoldiersFacilityComponent.SlotType.Worker))
                {
                    workerModifier += Def.WorkerDetectionMod;
                }
            }

            // Example: 24 base hours, one Level2 core at 12 hours and one worker at 0.5 pass (24,
            // 12, 1.5) to the base modifier step, and the float result becomes hours without an
            // int cast.
            this.AttackDetectionInterval = Base.Core.TimeUnit.FromHours(base.GetValueAfterAppliedModifiers(Def.BaseDetectionHours, aiAdditions, workerModifier));
        }
    }
}
