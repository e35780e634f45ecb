/*
 * Recalculates a Phoenix base's totals from the facilities in its layout. Update sets every value
 * back to zero, then goes through the facility components by type and adds up resource output,
 * power, capacities, health-scaled storage and containment, healing, training and repair. It then
 * works out power demand and whether anything is under construction, and sets the attack warning
 * time from the def plus the security stations. OnStatsUpdated fires only after all of this. The
 * properties keep their last values until Update runs again.
 */
using System;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;

namespace PhoenixPoint.Geoscape.Entities.Sites
{
    public class PhoenixBaseStats
    {
        public event Action OnStatsUpdated;

        private PhoenixPoint.Geoscape.Entities.PhoenixBases.GeoPhoenixBaseLayout _layout;
        private GeoPhoenixBaseDef _baseDef;
        
        public int PowerConsumption { get; private set; }
        public int PowerOutput { get; private set; }
        /// <summary>
        /// Negative when powered facilities use more power than the base produces.
        /// </summary>
        public int RemainingPower => PowerOutput - PowerConsumption;
        public int TotalPowerRequirements { get; private set; }
        /// <summary>
        /// Compares output with the cost of every facility that can be powered, powered or not.
        /// Output 10, powered use 8 and total 14 give RemainingPower 2 with Underpowered true.
        /// </summary>
        public bool Underpowered => TotalPowerRequirements > PowerOutput;
        public TimeUnit BaseAttackWarningTime { get; private set; }
        public TimeUnit MinAttackWarningTime { get; private set; }
        public EarthUnits MistRepellerRangeIncrease { get; private set; }
        public int ScannersCapacity { get; private set; }
        public int SoldierCapacity { get; private set; }
        public int GroundVehicleCapacity { get; private set; }
        public int AircraftCapacity { get; private set; }
        public int ItemCapacity { get; private set; }
        public int StorageHealth { get; private set; }
        public int ContaimentCapacity { get; private set; }
        public int ContaimentHealth { get; private set; }
        public int HealSoldiersHP { get; private set; }
        public int HealSoldiersStamina { get; private set; }
        public int TrainSoldiersXP { get; private set; }
        public int GainSP { get; private set; }
        public int RepairAircraftHP { get; private set; }
        public int RepairVehiclesHP { get; private set; }
        public int HealMutogHP { get; private set; }
        public bool IsConstructing { get; private set; }
        /// <summary>
        /// The same pack is cleared and refilled on each Update, and ResourceOutput returns this
        /// same instance.
        /// </summary>
        PhoenixPoint.Common.Core.ResourcePack resourceOutput = new PhoenixPoint.Common.Core.ResourcePack();
        public ResourcePack ResourceOutput => resourceOutput;

        public PhoenixBaseStats(PhoenixPoint.Geoscape.Entities.PhoenixBases.GeoPhoenixBaseLayout layout, GeoPhoenixBaseDef baseDef)
        {
            _layout = layout;
            _baseDef = baseDef;
        }

        /// <summary>
        /// Every total is reset first, so repeated calls do not add to earlier results.
        /// </summary>
        internal void Update()
        {
            this.resourceOutput.Clear();
            this.PowerOutput = 0;
            this.PowerConsumption = 0;
            this.TotalPowerRequirements = 0;
            this.ScannersCapacity = 0;
            this.MistRepellerRangeIncrease = new EarthUnits(0);
            this.ItemCapacity = 0;
            this.SoldierCapacity = 0;
            this.StorageHealth = 0;
            this.ContaimentCapacity = 0;
            this.ContaimentHealth = 0;
            this.GroundVehicleCapacity = 0;
            this.AircraftCapacity = 0;
            this.HealSoldiersHP = 0;
            this.HealSoldiersStamina = 0;
            this.HealMutogHP = 0;
            this.TrainSoldiersXP = 0;
            this.RepairAircraftHP = 0;
            this.RepairVehiclesHP = 0;
            this.GainSP = 0;
            this.IsConstructing = false;
            foreach (ResourceGeneratorFacilityComponent resourceGenerator in _layout.QueryFacilitiesWithComponent<ResourceGeneratorFacilityComponent>(true))
            {
                resourceOutput.AddUniqueRange(resourceGenerator.ResourceOutput);
            }
            foreach (PowerFacilityComponent powerFacility in _layout.QueryFacilitiesWithComponent<PowerFacilityComponent>(true))
                this.PowerOutput += powerFacility.PowerOuput;
            foreach (SatelliteUplinkFacilityComponent scannerFacility in _layout.QueryFacilitiesWithComponent<SatelliteUplinkFacilityComponent>(true))
                this.ScannersCapacity += scannerFacility.ScannerCapacity;
            foreach (HealFacilityComponent healFacility in _layout.QueryFacilitiesWithComponent<HealFacilityComponent>(true))
            {
                // A facility with both flags adds HealOutput to soldiers and to mutogs. The cast
                // cuts each facility's value separately, so 2.7 + 2.7 adds up to 4, not 5.
                if (healFacility.HealSoldier)
                {
                    this.HealSoldiersHP += (int)healFacility.HealOutput;
                    this.HealSoldiersStamina += (int)healFacility.StaminaHealOutput;
                }
                if (healFacility.HealMutog)
                {
                    this.HealMutogHP += (int)healFacility.HealOutput;
                }
            }
            foreach (ExperienceFacilityComponent training in _layout.QueryFacilitiesWithComponent<ExperienceFacilityComponent>(true))
            {
                TrainSoldiersXP += training.ExperienceOutput;
                GainSP += training.SkillpointsOutput;
            }
            foreach (MistRepellerFacilityComponent repeller in _layout.QueryFacilitiesWithComponent<MistRepellerFacilityComponent>(true))
                this.MistRepellerRangeIncrease += repeller.MistRepellerRangeIncrease;
            // When the repellers add up to zero, the change becomes the negated decay: -300 km
            // with the def's default.
            if (MistRepellerRangeIncrease.Value == 0)
            {
                this.MistRepellerRangeIncrease = new EarthUnits(-_baseDef.MistRepellerDecay.Value);
            }
            
            foreach (ContainerFacilityComponent containerFacility in _layout.QueryFacilitiesWithComponent<ContainerFacilityComponent>(true))
            {
                this.ItemCapacity += containerFacility.ItemsCapacity;
                // Capacity is scaled by the facility's health, and a null facility counts as 0:
                // capacity 100 at 0.75 gives 75, cut to an int for each facility.
                this.StorageHealth += (int)(containerFacility.ItemsCapacity * (containerFacility.Facility?.HealthPercentage ?? 0f));
                this.SoldierCapacity += containerFacility.SoldiersCapacity;
            }
            foreach (VehicleSlotFacilityComponent vehicleSlotFacility in _layout.QueryFacilitiesWithComponent<VehicleSlotFacilityComponent>(true))
            {
                GroundVehicleCapacity += vehicleSlotFacility.Def.GroundVehicleSlots;
                AircraftCapacity += vehicleSlotFacility.Def.AircraftSlots;
                RepairAircraftHP += (int)vehicleSlotFacility.AircraftHealOuput;
                RepairVehiclesHP += (int)vehicleSlotFacility.VehicletHealOuput;
            }
            foreach (PrisonFacilityComponent prisonFacility in this._layout.QueryFacilitiesWithComponent<PrisonFacilityComponent>(true))
            {
                ContaimentCapacity += prisonFacility.ContaimentCapaclity;
                // Works the same way as storage health: containment capacity is scaled by the
                // facility's health and cut to an int.
                ContaimentHealth += (int)(prisonFacility.ContaimentCapaclity * (prisonFacility.Facility?.HealthPercentage ?? 0f));
            }
            // Consumption counts only powered facilities; TotalPowerRequirements counts every
            // facility that can be powered. One facility that is updating makes IsConstructing
            // true.
            foreach (GeoPhoenixFacility facility in this._layout.Facilities)
            {
                if (facility.CanBePowered)
                {
                    if (facility.IsPowered)
                        this.PowerConsumption += facility.Def.PowerCost;
                    this.TotalPowerRequirements += facility.Def.PowerCost;
                }
                if (facility.IsUpdating) IsConstructing = true;
            }
            // Starts again from the def's hours on each call, so the station intervals are not
            // added twice; 16 h plus a 4 h station gives 20 h. Stations don't change
            // MinAttackWarningTime.
            this.BaseAttackWarningTime = TimeUnit.FromHours(_baseDef.BaseAttackWarningTimeHours);
            this.MinAttackWarningTime = TimeUnit.FromHours(_baseDef.MinAttackWarningTimeHours);
            foreach (SecurityStationFacilityComponent securityStationFacility in this._layout.QueryFacilitiesWithComponent<SecurityStationFacilityComponent>(true))
            {
                this.BaseAttackWarningTime += securityStationFacility.AttackDetectionInterval;
            }
            OnStatsUpdated?.Invoke();
        }
    }
}
