/*
 * Exposes a prison facility's containment capacity as an integer, derived from the def value on
 * initialization and on each UpdateOutput call.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    [CreateAssetMenu(fileName = "PrisonFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/PrisonFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class PrisonFacilityComponentDef : GeoFacilityComponentDef
    {
        /// <summary>
        /// Default capacity of 4 for defs that do not set it.
        /// </summary>
        public int ContaimentCapacity = 4;

        public override GeoFacilityComponent InstanciateComponent()
        {
            return new PrisonFacilityComponent(this);
        }
    }

    [SerializeType]
    public class PrisonFacilityComponent : GeoFacilityComponent
    {
        public PrisonFacilityComponentDef Def { get { return GetDef<PrisonFacilityComponentDef>(); } }

        public int ContaimentCapaclity;

        public PrisonFacilityComponent(PrisonFacilityComponentDef def)
            : base(def)
        {
        }

        private PrisonFacilityComponent() { }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            this.UpdateOutput();
        }

        public override void UpdateOutput()
        {
            // Only the base modifier step can move the value, since additions are 0 and the
            // multiplier is 1; the int cast drops any fraction.
            this.ContaimentCapaclity = (int)base.GetValueAfterAppliedModifiers(Def.ContaimentCapacity, 0, 1);

            base.UpdateOutput();
        }
    }
}
