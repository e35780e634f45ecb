/*
 * Builds a facility's resource output pack from a def's base pack, per-core packs for installed AI
 * cores and per-worker packs, then scales every unit by a worker multiplier. Initialization links
 * the sibling AI core and soldier slot components, subscribes to their changes and computes output
 * once; each relevant change recomputes output and then asks the owning base to refresh its stats.
 */
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using System;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    [CreateAssetMenu(fileName = "ResourceGeneratorFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/ResourceGeneratorFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class ResourceGeneratorFacilityComponentDef : GeoFacilityComponentDef
    {
        public ResourcePack BaseResourcesOutput;

        [Header("Per AI core output")]
        public ResourcePack AILevel1Output;
        public ResourcePack AILevel2Output;
        public ResourcePack AILevel3Output;

        /// <summary>
        /// Each worker contributes both an extra pack and a step to the multiplier that scales the
        /// whole output.
        /// </summary>
        [Header("Per worker modifications")]
        public ResourcePack WorkerAdditionalOutput;
        public float WorkerOutputMod;

        public override bool IsProductionComponent => true;

        public override GeoFacilityComponent InstanciateComponent()
        {
            return new ResourceGeneratorFacilityComponent(this);
        }
    }

    [SerializeType]
    public class ResourceGeneratorFacilityComponent : GeoFacilityComponent
    {
        public ResourceGeneratorFacilityComponentDef Def { get { return GetDef<ResourceGeneratorFacilityComponentDef>(); } }

        /// <summary>
        /// Created once and refilled in place by UpdateOutput, so callers holding this reference
        /// see the updated contents.
        /// </summary>
        public ResourcePack ResourceOutput { get; private set; } = new ResourcePack();

        private AICoreFacilityComponent _aiCoreComponent;
        private UseSoldiersFacilityComponent _useSoldiersComponent;

        public ResourceGeneratorFacilityComponent(ResourceGeneratorFacilityComponentDef def) : base(def)
        {
        }

        private ResourceGeneratorFacilityComponent() { }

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

            this.UpdateOutput();
        }

        private void AICoreSlotChanged(AICoreFacilityComponent component, int slotIndex, Common.Core.AICoreType oldValue, Common.Core.AICoreType newValue)
        {
            this.UpdateOutput();

            // The stats refresh runs after UpdateOutput, so whatever UpdateStats reads from this
            // component is already current; it is skipped when the context has no facility.
            if (this.Context.Facility != null)
            {
                this.Context.Facility.PxBase.UpdateStats();
            }
        }

        private void SoldierSlotChanged(UseSoldiersFacilityComponent component, UseSoldiersFacilityComponent.SoldierSlotChangedContext context)
        {
            // Only Worker-slot changes alter output here.
            if (context.Type == UseSoldiersFacilityComponent.SlotType.Worker)
            {
                this.UpdateOutput();

                if (this.Context.Facility != null)
                {
                    this.Context.Facility.PxBase.UpdateStats();
                }
            }
        }

        public override void UpdateOutput()
        {
            // Clearing first keeps repeated calls from stacking previous results on top of the new
            // ones.
            this.ResourceOutput.Clear();

            this.ResourceOutput.AddUniqueRange(Def.BaseResourcesOutput);

            if (this._aiCoreComponent != null)
            {
                foreach (var item in _aiCoreComponent.ActiveSlots)
                {
                    // Each active slot adds its level's pack once; values outside the three levels
                    // add nothing.
                    switch (item)
                    {
                        case Common.Core.AICoreType.Level1:
                            {
                                this.ResourceOutput.AddUniqueRange(Def.AILevel1Output);
                                break;
                            }
                        case Common.Core.AICoreType.Level2:
                            {
                                this.ResourceOutput.AddUniqueRange(Def.AILevel2Output);
                                break;
                            }
                        case Common.Core.AICoreType.Level3:
                            {
                                this.ResourceOutput.AddUniqueRange(Def.AILevel3Output);
                                break;
                            }
                    }
                }
            }

            float workerModifiers = 1;
            if (this._useSoldiersComponent != null)
            {
                foreach (GeoCharacter unit in this._useSoldiersComponent.GetActiveSoldiers(UseSoldiersFacilityComponent.SlotType.Worker))
                {
                    // Worker packs are added before scaling, so the multiplier applies to them as
                    // well as to base and AI output.
                    this.ResourceOutput.AddUniqueRange(Def.WorkerAdditionalOutput);
                    workerModifiers += Def.WorkerOutputMod;
                }
            }

            float componentModifiers = workerModifiers;
            for (int i = 0; i < ResourceOutput.Count; i++)
            {
                // Example: a pack with one unit of 10 and two workers at 0.25 each gives a
                // multiplier of 1.5, so that unit is replaced with the base step's result for (10,
                // 0, 1.5); additions are 0 because AI output is already in the pack.
                this.ResourceOutput[i] = new ResourceUnit(ResourceOutput[i].Type, base.GetValueAfterAppliedModifiers(ResourceOutput[i].Value, 0, componentModifiers));
            }

            base.UpdateOutput();
        }
    }
}
