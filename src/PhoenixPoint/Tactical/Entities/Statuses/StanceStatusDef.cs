/*
 * Holds the data a StanceStatus applies: an animation set override, stat modifications, item-tag
 * equipment modifications and an optional shader.
 */
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "StabilityStanceStatusDef", menuName = "Defs/Statuses/StabilityStanceStatus")]
	public class StanceStatusDef : TacStatusDef
	{
		/// <summary>
		/// Stance animations.
		/// </summary>
		[FormerlySerializedAs("StabilityStanceAnimations")]
		[Header("Stance Status")]
		public TacActorAnimActionsDef StanceAnimations;
		
		/// <summary>
		/// Stat Modifications.
		/// </summary>
		public ItemStatModification[] StatModifications;
		/// <summary>
		/// Added with the status as source on every apply and removed on unapply.
		/// </summary>
		public EquipmentItemTagStatModification[] EquipmentsStatModifications;
		/// <summary>
		/// Set as the actor's special shader while applied; when non-null, it is reset to none on
		/// unapply.
		/// </summary>
		public Shader StanceShader;
	}
}
