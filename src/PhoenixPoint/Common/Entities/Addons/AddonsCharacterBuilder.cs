/*
 * Builds a character from addons. It creates an AddonsManager from a def and gathers ItemDefs from
 * a TacCharacterDef into the Addons list. It keeps AddonInstances, a map from each def to its
 * spawned Item, matched to that list. Inside a running game, skin data is first loaded through an
 * AssetsReferencesLoader whose FinishedLoading event calls RebuildCharacter; otherwise the rebuild
 * runs at once. Each rebuild destroys instances no longer listed and re-creates detached ones,
 * then attaches them, dropping conflicting addons if plain setup fails. OnCharacterRebuilded fires
 * at the end.
 */
using Base;
using Base.Assets;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	public class AddonsCharacterBuilder : MonoBehaviour, IAddonsManagerProvider
	{
		[Header("Addon Manager that provides the rig and chassis (root) addon. [Required]")]
		public AddonsManagerDef AddonsManagerDef;

		[Header("Will add all body parts and items from this def to the list of addons (if any). [Optional]")]
		public TacCharacterDef TacCharacterDef;

		public CollidersRagdollActivationMode CollidersRagdollMode = CollidersRagdollActivationMode.Targeting;

		public bool ProcessRigidbodiesAndJoints = true;

		[Header("Can be changed dynamically runtime IN EDITOR. Updates manually in game.")]
		public List<ItemDef> Addons = new List<ItemDef>();

		private DefRepository _repo;

		private AssetsReferencesLoader _assetsLoader;

		public Dictionary<ItemDef, Item> AddonInstances { get; } = new Dictionary<ItemDef, Item>();


		public AddonsManager AddonsManager { get; private set; }

		public bool IsInitialized => AddonsManager != null;

		public event Action OnCharacterRebuilded;

		private void Awake()
		{
			// The loader exists only with a running game. A null _assetsLoader later selects
			// immediate rebuilding and is passed to SetupRig.
			if (GameUtl.Game() != null)
			{
				_assetsLoader = new AssetsReferencesLoader();
				_assetsLoader.FinishedLoading += RebuildCharacter;
				_repo = GameUtl.GameComponent<DefRepository>();
			}
			// Without a game-provided repository, a DefRepository is added to this GameObject so
			// instantiation still works.
			if (!_repo)
			{
				_repo = base.gameObject.AddComponent<DefRepository>();
			}
			// Nothing is built without a manager def; UseAddonManager can supply one later.
			if (AddonsManagerDef == null)
			{
				return;
			}
			if (AddonsManager == null)
			{
				AddonsManager = InstantiateAddonManager(AddonsManagerDef, base.transform);
			}
			if ((bool)TacCharacterDef)
			{
				// An empty BodypartItems array falls back to the body-part defs of the template's
				// CharacterBodyStateDef, if it has one.
				if (TacCharacterDef.Data.BodypartItems.Length == 0)
				{
					CharacterBodyStateDef componentDef = TacCharacterDef.Data.ComponentSetTemplate.GetComponentDef<CharacterBodyStateDef>();
					if ((bool)componentDef)
					{
						Addons.AddRange(componentDef.BodyPartsDefs.AsEnumerable());
					}
				}
				else
				{
					Addons.AddRange(TacCharacterDef.Data.BodypartItems.AsEnumerable());
				}
				// Only the first equipment item becomes an addon.
				if (TacCharacterDef.Data.EquipmentItems.Length != 0)
				{
					Addons.Add(TacCharacterDef.Data.EquipmentItems[0]);
				}
			}
			StartRebuildCharacter();
		}

		private void OnDestroy()
		{
			if (_assetsLoader != null)
			{
				_assetsLoader.FinishedLoading -= RebuildCharacter;
				_assetsLoader.Dispose();
			}
		}

		private AddonsManager InstantiateAddonManager(AddonsManagerDef addonsManagerDef, Transform container)
		{
			AddonsManager addonsManager = _repo.Instantiate<AddonsManager>(addonsManagerDef);
			// Ragdoll mode and the rigidbody flag are set before SetupRig so the rig is built with
			// them.
			addonsManager.SetRagdollMode(CollidersRagdollMode);
			addonsManager.ProcessRigidbodiesAndJoints = ProcessRigidbodiesAndJoints;
			addonsManager.SetupRig(container, _assetsLoader == null);
			if (_assetsLoader != null)
			{
				// Releases whatever the loader held, then loads the skin data of the chassis addon
				// and its sub-addons, skipping null entries.
				_assetsLoader.Dispose();
				IEnumerable<AddonSkinDataBase> roots = from s in from a in addonsManagerDef.SkeletonChassisAddonDef.SelectMany((AddonDef a) => a)
					select a.SkinData
					where s != null
					select s;
				_assetsLoader.StartLoadingRoots(roots, this);
			}
			return addonsManager;
		}

		public bool UseAddonManager(AddonsManagerDef def)
		{
			// Returns true only when the def actually changes, but the character is rebuilt either
			// way.
			bool result = AddonsManagerDef != def;
			if (_repo == null)
			{
				_repo = base.gameObject.AddComponent<DefRepository>();
			}
			if (result)
			{
				AddonsManagerDef = def;
				if (AddonsManager != null)
				{
					AddonsManager.Destroy();
					AddonsManager = null;
				}
				AddonsManager = InstantiateAddonManager(AddonsManagerDef, base.transform);
				// Addons is refilled from BodypartItems plus the first equipment item. Stale
				// entries in AddonInstances are cleaned up by RebuildCharacter, not here.
				Addons.Clear();
				if ((bool)TacCharacterDef)
				{
					Addons.AddRange(TacCharacterDef.Data.BodypartItems.AsEnumerable());
					if (TacCharacterDef.Data.EquipmentItems.Length != 0)
					{
						Addons.Add(TacCharacterDef.Data.EquipmentItems[0]);
					}
				}
			}
			StartRebuildCharacter();
			return result;
		}

		public void StartRebuildCharacter()
		{
			if (_assetsLoader == null)
			{
				RebuildCharacter();
				return;
			}
			// Only non-null defs without an instance need assets. If there are none, rebuild now
			// unless a load is already running, whose FinishedLoading will rebuild.
			HashSet<ItemDef> newAddons = (from a in Addons
				where a != null && !AddonInstances.ContainsKey(a)
				select a).ToHashSet();
			if (!newAddons.Any())
			{
				if (!_assetsLoader.IsLoading)
				{
					RebuildCharacter();
				}
			}
			else
			{
				// Each new def is enumerated with its sub-addons so all their skin data loads
				// together.
				IEnumerable<AddonSkinDataBase> roots = from s in from a in newAddons.SelectMany((ItemDef a) => a)
					select a.SkinData
					where s != null
					select s;
				_assetsLoader.StartLoadingRoots(roots, this);
			}
		}

		private void RebuildCharacter()
		{
			if (AddonsManager == null)
			{
				return;
			}
			// The chassis addon is created and attached once, when the manager still has no root.
			if (AddonsManager.RootAddon == null && AddonsManager.AddonsManagerDef.SkeletonChassisAddonDef != null)
			{
				_repo.Instantiate<Addon>(AddonsManager.AddonsManagerDef.SkeletonChassisAddonDef).TransferToEmpty(AddonsManager);
			}
			// Computed before stale entries are removed, so it holds only defs that have never
			// been instantiated.
			HashSet<ItemDef> toInstantiate = (from a in Addons
				where a != null && !AddonInstances.ContainsKey(a)
				select a).ToHashSet();
			// ToList takes a snapshot because removing from the dictionary while enumerating it
			// would throw.
			foreach (KeyValuePair<ItemDef, Item> removedInstance in (from a in AddonInstances
				where !Addons.Contains(a.Key)
				select a).ToList())
			{
				removedInstance.Value.Destroy();
				AddonInstances.Remove(removedInstance.Key);
			}
			// Instances not attached to the manager are re-created. Their keys join toInstantiate
			// and their entries are removed first, since Dictionary.Add throws on a duplicate key.
			toInstantiate.AddRange(from p in AddonInstances
				where !p.Value.IsAttachedToManager
				select p.Key);
			AddonInstances.RemoveWhere((KeyValuePair<ItemDef, Item> p) => !p.Value.IsAttachedToManager);
			foreach (ItemDef addonDef in toInstantiate)
			{
				AddonInstances.Add(addonDef, _repo.Instantiate<Item>(addonDef));
			}
			// With no chassis, the first instance is attached to serve as the root.
			if (AddonsManager.RootAddon == null && AddonInstances.Count > 0)
			{
				AddonsManager.TryAttachAddon(AddonInstances.FirstOrDefault().Value);
			}
			if (!AddonsManager.SetupAddons((from a in AddonInstances
				where !a.Value.IsAttachedToManager
				select a.Value).ToList(), false))
			{
				// When plain setup fails, conflicts are collected; if the test succeeds, each
				// conflicting addon is destroyed and removed from both collections, so later
				// rebuilds do not create it again, before setup is retried with true.
				HashSet<Addon> conflictingAddons = new HashSet<Addon>();
				if (AddonsManager.RootAddon.TestForceBulkAttachAddons((from a in AddonInstances
					where !a.Value.IsAttachedToManager
					select a.Value).ToList(), conflictingAddons))
				{
					foreach (Addon conflictingAddon in conflictingAddons)
					{
						conflictingAddon.Destroy();
						ItemDef key = conflictingAddon.AddonDef as ItemDef;
						if (key != null)
						{
							AddonInstances.Remove(key);
							Addons.Remove(key);
						}
					}
					AddonsManager.SetupAddons((from a in AddonInstances
						where !a.Value.IsAttachedToManager
						select a.Value).ToList(), true);
				}
			}
			// Every addon under the root refreshes its tags after attachment changes.
			foreach (Addon addon in AddonsManager.RootAddon)
			{
				addon.RefreshTags();
			}
			this.OnCharacterRebuilded?.Invoke();
		}

		[ContextMenu("Release Loaded Assets")]
		private void ReleaseLoadedAssets()
		{
			_assetsLoader?.Dispose();
		}
	}
}
