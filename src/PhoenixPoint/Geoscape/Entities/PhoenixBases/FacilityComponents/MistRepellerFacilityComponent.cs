/*
 * Holds a mist repeller facility's range growth rate, recomputed from the def's ExpansionRate
 * through the base modifier step when the component initializes or when UpdateOutput is called.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    [CreateAssetMenu(fileName = "MistRepellerFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/MistRepellerFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class MistRepellerFacilityComponentDef : GeoFacilityComponentDef
    {
        /// <summary>
        /// Defaults to 100 units; the tooltip gives it as km per day.
        /// </summary>
        [Tooltip("How much to increase mist repeller in km per day")]
        public Common.Core.EarthUnits ExpansionRate = new Common.Core.EarthUnits(100f);

        public override GeoFacilityComponent InstanciateComponent()
        {
            return new MistRepellerFacilityComponent(this);
        }
    }

    [SerializeType]
    public class MistRepellerFacilityComponent : GeoFacilityComponent
    {
        public MistRepellerFacilityComponentDef Def { get { return GetDef<MistRepellerFacilityComponentDef>(); } }

        /// <summary>
        /// Returns the value cached by the last UpdateOutput, not the def value directly.
        /// </summary>
        public Common.Core.EarthUnits MistRepellerRangeIncrease { get { return this._expansionRate; } }

        public MistRepellerFacilityComponent(MistRepellerFacilityComponentDef def) : base(def)
        {
            
        }

        private MistRepellerFacilityComponent() { }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            this.UpdateOutput();
        }

        public override void UpdateOutput()
        {
            // Passes no additions and a multiplier of 1, so only modifiers handled inside the base
            // step can change the def value; unlike the integer components, the result keeps its
            // fraction.
            this._expansionRate = new Common.Core.EarthUnits(base.GetValueAfterAppliedModifiers(Def.ExpansionRate.Value, 0, 1));

            base.UpdateOutput();
        }

        #region Instance variables
        private Common.Core.EarthUnits _expansionRate;
        #endregion
    }
}
