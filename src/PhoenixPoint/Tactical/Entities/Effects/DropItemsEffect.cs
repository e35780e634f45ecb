/*
 * Detaches the addons in the configured slots from an actor and moves them onto a separate ragdoll
 * rig, so they fall away as physics objects. The rig is built from the def's own addons manager
 * def or, if none, the actor's. It is placed at the actor's rig root and given the actor's pose
 * after the transfer. It is then optionally pushed by a force.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.UI;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PhoenixPoint.Common.Entities.Items;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class DropItemsEffect : Effect
	{
		public DropItemsEffectDef DropItemsEffectDef => this.Def<DropItemsEffectDef>();

		protected override void OnApply(EffectTarget target)
		{
			// The target param must be the TacticalActor; any other object makes this cast throw.
			TacticalActor tacticalActor = (TacticalActor)target.Param;
			AddonsManager addonsManager = tacticalActor.AddonsManager;

			DefRepository defRepo = GameUtl.GameComponent<DefRepository>();
			Transform dropRoot = new GameObject($"DropItemsEffect-{DropItemsEffectDef.name}")
			{
				transform =
				{
					position = addonsManager.RigRootContainer.position,
					rotation = addonsManager.RigRootContainer.rotation
				}
			}.transform;

			AddonsManager dropAddonsManager = defRepo.Instantiate<AddonsManager>(DropItemsEffectDef.DroppedAddonsManagerDef ?? addonsManager.AddonsManagerDef, null);
			dropAddonsManager.SetupRig(dropRoot, processAnimations: true);
			dropAddonsManager.SetRagdollMode(CollidersRagdollActivationMode.Ragdoll);
			UnityUtil.FilterInComponents(dropAddonsManager.RigRoot.gameObject, typeof(AddonPhysicsCrashHackFix));
			AddonSlotDef[] slotsToDrop = DropItemsEffectDef.SlotsToDrop;
			foreach (AddonSlotDef addonSlotDef in slotsToDrop)
			{
				// The addons are copied to a list so the loop walks a fixed snapshot while they
				// are detached.
				List<Addon> allDirectAddons = addonsManager.RootAddon.FindAddonSlot(addonSlotDef).GetAllDirectAddons().ToList();
				foreach (Addon addon in allDirectAddons)
				{
					// An addon attached to a main addon is treated as an Item. It is recorded as
					// disconnected in the body state and cut from its main addon before detaching.
					if (addon.MainAddon != null)
					{
						Item droppedItem = (Item)(object)addon;
						tacticalActor.BodyState.RegisterDisconnectedSubaddon(droppedItem);
						addon.ForceDisconnectFromMainAddon();
					}
					foreach (Addon detachedAddon in addon.Detach())
					{
						if (!dropAddonsManager.TryAttachAddon(detachedAddon))
						{
							Debug.LogError(string.Format("Drop items effect could not attach {0} to be dropped.", detachedAddon));
						}
					}
				}
			}

			UnityUtil.CopyPoseFrom(dropAddonsManager.RigRoot, addonsManager.RigRoot);
			if (DropItemsEffectDef.RagdollForwardForce.sqrMagnitude > 0f)
			{
				foreach (Rigidbody droppedBody in (from a in dropAddonsManager.RootAddon
					where a.IsVisible
					select a).SelectMany((Addon a) => a.GetAllComponents<Rigidbody>()))
				{
					// The force is given in the drop root's local space, and
					// ForceMode.Acceleration ignores each body's mass; only rigidbodies of visible
					// addons are pushed.
					droppedBody.AddForce(dropRoot.TransformDirection(DropItemsEffectDef.RagdollForwardForce), ForceMode.Acceleration);
				}
			}
		}
	}
}
