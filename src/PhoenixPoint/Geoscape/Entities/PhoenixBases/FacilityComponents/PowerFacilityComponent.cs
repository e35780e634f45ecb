/*
 * Exposes a power facility's output as an integer, recomputed from the def's PowerOutput when the
 * component initializes and whenever UpdateOutput is called.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    [CreateAssetMenu(fileName = "PowerFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/PowerFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class PowerFacilityComponentDef : GeoFacilityComponentDef
    {
        /// <summary>
        /// Default of 10 for def assets that do not set it.
        /// </summary>
        public int PowerOutput = 10;

        public override bool IsProductionComponent => true;

        public override GeoFacilityComponent InstanciateComponent()
        {
            return new PowerFacilityComponent(this);
        }
    }

    [SerializeType]
    public class PowerFacilityComponent : GeoFacilityComponent
    {
        public PowerFacilityComponentDef Def { get { return GetDef<PowerFacilityComponentDef>(); } }

        public int PowerOuput;

        public PowerFacilityComponent(PowerFacilityComponentDef def)
            : base(def)
        {
        }

        private PowerFacilityComponent() { }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            this.UpdateOutput();
        }

        public override void UpdateOutput()
        {
            // Additions of 0 and a multiplier of 1 leave any change to the base modifier step; the
            // cast to int truncates, so 10.9 becomes 10.
            this.PowerOuput = (int)base.GetValueAfterAppliedModifiers(Def.PowerOutput, 0, 1);

            base.UpdateOutput();
        }
    }
}
