/*
 * Editor asset defining an item slot, read by ItemSlot for stat names, damage handling, hand count
 * and display name.
 */
using Base.UI;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
	[CreateAssetMenu(fileName = "ItemSlotDef", menuName = "Defs/Characters/ItemSlotDef")]
	public class ItemSlotDef : AddonSlotDef
	{
		/// <summary>
		/// Used as the prefix of the slot's stat names.
		/// </summary>
		public string SlotName;

		[Tooltip("Controlling the damage propagation behavior.\nSlot damage handler is for body parts; damage is applied to Actor as well.")]
		public DamageHandler DamageHandler;

		public bool ProvidesHand;

		[Header("If the owning addon and the attached one need to be highlighted together")]
		public bool LinkHighlights;

		public LocalizedTextBind DisplayName;

		[Tooltip("Is this slot optional")]
		public bool Optional;
	}
}
