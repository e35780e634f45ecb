/*
 * Configures the soldier facility component: slot counts, whether heavily injured or exhausted
 * soldiers may fill each slot type, and which stat drives auto-assignment. InstanciateComponent
 * builds the runtime component from it.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
	[SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef), Embedded = true)]
	[CreateAssetMenu(fileName = "UseSoldiersFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/UseSoldiersFacilityComponentDef")]
	public class UseSoldiersFacilityComponentDef : GeoFacilityComponentDef
	{
		public enum AutoAssingPriority
		{
			None,
			Health,
			Stamina,
			Experience
		}

		/// <summary>
		/// The worker and user counts fix the array lengths when the component is constructed.
		/// </summary>
		public int WorkerSlots;

		public int UserSlots;

		[Tooltip("True to can heavy injured/exhausted soldiers assigned as users")]
		public bool CanAssignUsersWithIssues;

		[Tooltip("True to can heavy injured/exhausted soldiers assigned as workers")]
		public bool CanAssignWorkersWithIssues;

		public int AutoAssignPriority;

		[Tooltip("Based on what should solders be auto assigned/unassigned")]
		public AutoAssingPriority AutoAssignType;

		public override GeoFacilityComponent InstanciateComponent()
		{
			return new UseSoldiersFacilityComponent(this);
		}
	}
}
