/*
 * Represents a slot on a tactical item that can act as its own damage receiver. When the def's
 * DamageHandler is Slot, the slot registers health and armor stats on the owning actor's status
 * and pools into them the health and armor of each item attached to it. It also switches its items
 * off or on when its health reaches zero or leaves zero. With any other handler, most damage
 * members return neutral defaults or defer to the owning item's parent. Highlight and shader calls
 * are forwarded to the strong item and every weak item.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
	public class ItemSlot : Addon.AddonSlotImpl, StatHolder, IDamageReceiver, IHighlightable
	{
		public TacticalItem OwnerItem
		{
			get
			{
				return this.Owner as TacticalItem;
			}
		}

		public ItemSlotDef ItemSlotDef
		{
			get
			{
				return (ItemSlotDef)this.BaseDef;
			}
		}

		public TacticalItem StrongItem
		{
			get
			{
				return this.StrongAddon as TacticalItem;
			}
		}

		public IEnumerable<TacticalItem> WeakItems
		{
			get
			{
				return this._weakAddons.Select((Addon addon) => (TacticalItem)addon);
			}
		}

		public DamageHandler DamageHandler
		{
			get
			{
				return this.ItemSlotDef.DamageHandler;
			}
		}

		public string DisplayName
		{
			get
			{
				return this.ItemSlotDef.DisplayName.Localize(null);
			}
		}

		public bool Enabled
		{
			get
			{
				// A slot counts as enabled while its health stays above 1E-05, so a health of
				// exactly zero, or one within that margin of it, disables it.
				return (float)this.GetHealth() > 1E-05f;
			}
		}

		/// <summary>
		/// Returns 1 only when the def sets ProvidesHand and either the slot is enabled or the
		/// caller asks to count disabled slots. For example, a hand slot at zero health gives 0
		/// unless providesHandsIfDisabled is true.
		/// </summary>
		public int GetHandsProvided(bool providesHandsIfDisabled)
		{
			if (!providesHandsIfDisabled && !this.Enabled)
			{
				return 0;
			}
			if (!this.ItemSlotDef.ProvidesHand)
			{
				return 0;
			}
			return 1;
		}

		public IEnumerable<StatHolder> PrivateProxyStatHolders
		{
			get
			{
				// A caller enumerating this gets null, not an empty sequence.
				return null;
			}
		}

		public override void Init(BaseDef def, DefRepository repo)
		{
			base.Init(def, repo);
			this.DamageImplementation.Init();
		}

		public void OnActorEnterPlay()
		{
			if (this.DamageHandler != DamageHandler.Slot)
			{
				return;
			}
			// The two event subscriptions here are removed again in OnActorExitPlay. With
			// EventSenderOverride set, events raised by the shared implementation name this slot
			// as the sender.
			this.DamageImplementation.OnActorEnterPlay(this.OwnerItem.TacticalActorBase, this);
			this.DamageImplementation.EventSenderOverride = this;
			this.DamageImplementation.ReachedZeroHealth += this.OnHealthReachingZero;
			this.DamageImplementation.NoLongerAtZeroHealth += this.OnHealthNoLongerZero;
		}

		public void OnActorExitPlay()
		{
			if (this.DamageHandler != DamageHandler.Slot)
			{
				return;
			}
			this.DamageImplementation.OnActorExitPlay();
			this.DamageImplementation.EventSenderOverride = null;
			this.DamageImplementation.ReachedZeroHealth -= this.OnHealthReachingZero;
			this.DamageImplementation.NoLongerAtZeroHealth -= this.OnHealthNoLongerZero;
		}

		public void RegisterStats()
		{
			if (this.DamageHandler != DamageHandler.Slot)
			{
				return;
			}
			// Stat names are built from SlotName, for example "Head" gives "Head_Health" and
			// "Head_Armor", and both stats are placed in the owning actor's status.
			this.GetHealth().Init(this.GetSlotName() + "_Health", this, this.OwnerItem.TacticalActorBase.Status);
			this.GetHealth().RoundingMode = StatRoundingMode.Ceil;
			this.GetArmor().Init(this.GetSlotName() + "_Armor", this, this.OwnerItem.TacticalActorBase.Status);
		}

		public void UnregisterStats()
		{
			if (this.DamageHandler != DamageHandler.Slot)
			{
				return;
			}
			this.OwnerItem.TacticalActorBase.Status.RemoveStat(this.GetHealth());
			this.OwnerItem.TacticalActorBase.Status.RemoveStat(this.GetArmor());
		}

		public ViewElementDef GetVisualElement()
		{
			// Returns the ViewElementDef of the first direct item that has one, in the order
			// GetAllDirectAddons yields them, or null if none has one.
			foreach (TacticalItem tacticalItem in this.GetAllDirectItems(false))
			{
				if (tacticalItem.TacticalItemDef.ViewElementDef != null)
				{
					return tacticalItem.TacticalItemDef.ViewElementDef;
				}
			}
			return null;
		}

		/// <summary>
		/// Lazily keeps only the addons that are TacticalItems, and with onlyBodyparts only those
		/// marked IsBodyPart.
		/// </summary>
		public IEnumerable<TacticalItem> GetAllDirectItems(bool onlyBodyparts = false)
		{
			IEnumerable<Addon> allDirectAddons = this.GetAllDirectAddons();
			foreach (Addon addon in allDirectAddons)
			{
				TacticalItem tacticalItem = addon as TacticalItem;
				if (tacticalItem != null)
				{
					if (!onlyBodyparts || tacticalItem.IsBodyPart)
					{
						yield return tacticalItem;
					}
				}
			}
		}

		public void ApplyDamage(DamageResult damageResult)
		{
			// Statistics are recorded against the first direct item's def only, and only if a
			// current level exists. The damage itself is applied even when the slot holds no
			// items.
			TacticalItem firstItem = this.GetAllDirectItems(false).FirstOrDefault<TacticalItem>();
			if (firstItem != null)
			{
				GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>().GameplayStatistics.RegisterBodypartDamage(firstItem.TacticalItemDef, damageResult);
			}
			this.DamageImplementation.ApplyDamage(damageResult);
		}

		private void OnHealthReachingZero(IDamageReceiver receiver, float prevValue, float unclampedValue)
		{
			// The receiver and health values passed in are ignored, because the slot only reacts
			// to the crossing itself.
			Debug.Log(string.Format("Disabling Item Slot \"{0}\" for \"{1}\"", this.ItemSlotDef.name, this.GetActor()));
			this.SetToDisabled();
		}

		private void OnHealthNoLongerZero(IDamageReceiver receiver, float prevValue, float unclampedValue)
		{
			Debug.Log(string.Format("Enabling Item Slot \"{0}\" for \"{1}\"", this.ItemSlotDef.name, this.GetActor()));
			this.SetToEnabled();
		}

		public TacticalActorBase GetActor()
		{
			// The actor is looked up on the rig root of the owner's addons manager. The result is
			// null when the owner has no addons manager.
			return this.Owner.GetAddonsManager()?.RigRootContainer.GetComponent<TacticalActorBase>();
		}

		public IDamageReceiver GetParent()
		{
			// Non-slot handlers pass the question to the owning item's parent, so damage skips
			// past this slot. Slot handlers report the actor as their parent.
			if (this.DamageHandler != DamageHandler.Slot)
			{
				IDamageReceiver ownerItem = this.OwnerItem;
				if (ownerItem == null)
				{
					return null;
				}
				return ownerItem.GetParent();
			}
			else
			{
				IDamageReceiver iDamageReceiver = this.GetActor();
				if (iDamageReceiver == null)
				{
					return null;
				}
				return iDamageReceiver;
			}
		}

		public StatusStat GetArmor()
		{
			return this.DamageImplementation.GetArmor();
		}

		public StatusStat GetHealth()
		{
			return this.DamageImplementation.GetHealth();
		}

		public DamageApplicationType GetApplicationType()
		{
			// Object is returned only when no parent can be found, for example when the slot is
			// detached from any actor.
			if (this.GetParent() == null)
			{
				return DamageApplicationType.Object;
			}
			return DamageApplicationType.BodyPart;
		}

		public Transform GetAimPoint()
		{
			if (!this.HasAttachedAddons)
			{
				return null;
			}
			// Takes the aim point of the first visible direct item that has one.
			Transform aimPoint = (from item in (from item in this.GetAllDirectItems(false)
			where item.IsVisible && item.GetAimPoint() != null
			select item).Select((TacticalItem item) => item.GetAimPoint())
			select item).FirstOrDefault<Transform>();
			// A missing aim point is logged as an error only for Slot handlers, and null is still
			// returned.
			if (this.DamageHandler == DamageHandler.Slot && aimPoint == null)
			{
				string rigRootName = "[Missing transform]";
				AddonsManager addonsManager = this.Owner.GetAddonsManager();
				Transform rigRoot = ((addonsManager != null) ? addonsManager.RigRootContainer : null);
				if (rigRoot != null)
				{
					rigRootName = rigRoot.name;
				}
				Debug.LogError(string.Format("Slot {0} has no aim point for {1}!", this, rigRootName), rigRoot);
			}
			return aimPoint;
		}

		public string GetSlotName()
		{
			return this.ItemSlotDef.SlotName;
		}

		public string GetDisplayName()
		{
			return this.ItemSlotDef.DisplayName.Localize(null);
		}

		public void OnParentDisabled()
		{
			// The items are copied to a list before any are told, so the loop does not walk the
			// slot's addons live while each item reacts.
			foreach (TacticalItem tacticalItem in this.GetAllDirectItems(false).ToList<TacticalItem>())
			{
				tacticalItem.OnParentDisabled();
			}
		}

		/// <summary>
		/// An item already at minimum health, within 1E-05, is disabled directly. Any other item
		/// only has its health set to the minimum.
		/// </summary>
		public void SetToDisabled()
		{
			// The items are copied to an array before their state is changed.
			foreach (TacticalItem tacticalItem in this.GetAllDirectItems(false).ToArray<TacticalItem>())
			{
				StatusStat health = tacticalItem.GetHealth();
				if (Utl.Equals((float)health.Value, (float)health.Min, 1E-05f))
				{
					tacticalItem.SetToDisabled();
				}
				else
				{
					tacticalItem.GetHealth().SetToMin();
				}
			}
		}

		/// <summary>
		/// Mirrors SetToDisabled using maximum health, but walks the items without copying them
		/// first.
		/// </summary>
		private void SetToEnabled()
		{
			foreach (TacticalItem tacticalItem in this.GetAllDirectItems(false))
			{
				StatusStat health = tacticalItem.GetHealth();
				if (Utl.Equals((float)health.Value, (float)health.Max, 1E-05f))
				{
					tacticalItem.SetToEnable();
				}
				else
				{
					tacticalItem.GetHealth().SetToMax();
				}
			}
		}

		public override void OnAddonAttached(Addon newAddon)
		{
			base.OnAddonAttached(newAddon);
			TacticalItem tacticalItem = newAddon as TacticalItem;
			if (tacticalItem == null)
			{
				return;
			}
			if (this.DamageHandler == DamageHandler.Slot)
			{
				// The item's max and current values are added to the slot's, with the max raised
				// first so the new value is not clamped by the old max. For example, a slot at 20
				// of 20 taking an item at 8 of 10 becomes 28 of 30.
				float maxHealth = (float)this.GetHealth().Max + (float)tacticalItem.GetHealth().Max;
				this.GetHealth().SetMax(maxHealth, true);
				float health = (float)this.GetHealth().Value + (float)tacticalItem.GetHealth().Value;
				this.GetHealth().Set(health, true);
				float maxArmor = (float)this.GetArmor().Max + (float)tacticalItem.GetArmor().Max;
				this.GetArmor().SetMax(maxArmor, true);
				float armor = (float)this.GetArmor().Value + (float)tacticalItem.GetArmor().Value;
				this.GetArmor().Set(armor, true);
			}
		}

		public override void OnAddonDetached(Addon newAddon)
		{
			base.OnAddonDetached(newAddon);
			TacticalItem tacticalItem = newAddon as TacticalItem;
			if (tacticalItem == null)
			{
				return;
			}
			if (this.DamageHandler == DamageHandler.Slot)
			{
				// Reverses OnAddonAttached by subtracting the item's max and current health and
				// armor from the slot's.
				float maxHealth = (float)this.GetHealth().Max - (float)tacticalItem.GetHealth().Max;
				this.GetHealth().SetMax(maxHealth, true);
				float health = (float)this.GetHealth().Value - (float)tacticalItem.GetHealth().Value;
				this.GetHealth().Set(health, true);
				float maxArmor = (float)this.GetArmor().Max - (float)tacticalItem.GetArmor().Max;
				this.GetArmor().SetMax(maxArmor, true);
				float armor = (float)this.GetArmor().Value - (float)tacticalItem.GetArmor().Value;
				this.GetArmor().Set(armor, true);
			}
		}

		public float GetDamageMultiplierFor(DamageTypeBaseEffectDef damageType, object source = null)
		{
			if (this.DamageHandler != DamageHandler.Slot)
			{
				// Non-slot handlers return a neutral multiplier that leaves the damage unchanged.
				return 1f;
			}
			return this.DamageImplementation.GetDamageMultiplierFor(damageType, source);
		}

		public bool Highlight(bool highlight, bool friendly, bool ability)
		{
			TacticalItem strongItem = this.StrongItem;
			if (strongItem != null)
			{
				strongItem.Highlight(highlight, friendly, ability);
			}
			foreach (TacticalItem tacticalItem in this.WeakAddons.OfType<TacticalItem>())
			{
				tacticalItem.Highlight(highlight, friendly, ability);
			}
			// Reports success whether or not any item was highlighted.
			return true;
		}

		public void SetSpecialShader(Shader shader)
		{
			TacticalItem strongItem = this.StrongItem;
			if (strongItem != null)
			{
				strongItem.SetSpecialShader(shader);
			}
			foreach (TacticalItem tacticalItem in this.WeakAddons.OfType<TacticalItem>())
			{
				tacticalItem.SetSpecialShader(shader);
			}
		}

		public IEnumerable<Renderer> GetHighlightableRenderers()
		{
			if (this.StrongItem != null)
			{
				foreach (Renderer renderer in this.StrongItem.GetHighlightableRenderers())
				{
					yield return renderer;
				}
			}
			foreach (TacticalItem tacticalItem in this.WeakItems)
			{
				foreach (Renderer renderer in tacticalItem.GetHighlightableRenderers())
				{
					yield return renderer;
				}
			}
		}

		public bool HasHighlightGameTag(GameTagDef gameTag)
		{
			if (this.StrongItem != null)
			{
				return this.StrongItem.HasHighlightGameTag(gameTag);
			}
			// When a strong item exists, its answer alone decides. Otherwise some weak item must
			// match, and gameTag itself must also convert to true.
			return this.WeakItems.Any((TacticalItem item) => item.HasHighlightGameTag(gameTag)) && gameTag;
		}

		/// <summary>
		/// Holds the slot's health and armor stats, its damage logic and its zero-health events,
		/// and is created along with the slot.
		/// </summary>
		public DamageReceiverImplementation DamageImplementation = new DamageReceiverImplementation();
	}
}
