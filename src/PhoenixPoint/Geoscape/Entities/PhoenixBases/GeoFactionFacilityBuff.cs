/*
 * Describes one faction-wide change to a facility type's values: which facility it targets,
 * whether it adds, multiplies or sets, and by how much.
 */
using Base.Core;
using Base.Defs;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases
{
	public class GeoFactionFacilityBuff
	{
		public GeoFactionFacilityBuff(PhoenixFacilityDef facilityDef, GeoFactionFacilityBuff.FacilityComponentModificationType modificationType, float amount)
		{
			FacilityDef = facilityDef;
			ModificationType = modificationType;
			Amount = amount;
		}

		public PhoenixFacilityDef FacilityDef;

		public GeoFactionFacilityBuff.FacilityComponentModificationType ModificationType;

		public float Amount;

		/// <summary>
		/// Add starts at 1, so the default value 0 is no member, and GetValue in the collection
		/// treats such a buff as neither Set, Add nor Multiply.
		/// </summary>
		public enum FacilityComponentModificationType
		{
			Add = 1,
			Multiply,
			Set
		}
	}
}
