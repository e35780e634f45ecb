/*
 * Lists the slots DropItemsEffect detaches, an optional local-space push for the dropped ragdoll
 * (zero means none), and an optional addons manager def for it.
 */
using Base.Defs;
using Base.Entities.Effects;
using PhoenixPoint.Common.Entities.Addons;
using UnityEngine;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "DropItemsEffectDef", menuName = "Defs/Effects/Drop Items Effect")]
	public class DropItemsEffectDef : EffectDef
	{
		public AddonSlotDef[] SlotsToDrop;

		public Vector3 RagdollForwardForce = Vector3.zero;

		public AddonsManagerDef DroppedAddonsManagerDef;
	}
}
