/*
 * Addons manager for characters that records an intent and can build a dummy manager.
 */
using Base.Defs;
using PhoenixPoint.Common.Entities.Addons;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
	public class CharacterAddonsManager : AddonsManager
	{
		public enum AddonManagerIntent
		{
			Normal,
			Dummy,
			Display
		}

		public AddonManagerIntent Intent;

		/// <summary>
		/// The cast throws if the def is not a CharacterAddonsManagerDef.
		/// </summary>
		public CharacterAddonsManagerDef CharacterAddonsManagerDef => (CharacterAddonsManagerDef)base.AddonsManagerDef;

		/// <summary>
		/// Turns off rig and visual processing and marks the manager Dummy before calling SetupRig,
		/// which is still asked to process animations.
		/// </summary>
		public static AddonsManager BuildAbstractManager(DefRepository repo, AddonsManagerDef addonManagerDef, Transform transform = null)
		{
			CharacterAddonsManager characterAddonsManager = repo.Instantiate<CharacterAddonsManager>(addonManagerDef);
			characterAddonsManager.ProcessRigAndVisuals = false;
			characterAddonsManager.Intent = AddonManagerIntent.Dummy;
			characterAddonsManager.SetupRig(transform, processAnimations: true);
			return characterAddonsManager;
		}
	}
}
