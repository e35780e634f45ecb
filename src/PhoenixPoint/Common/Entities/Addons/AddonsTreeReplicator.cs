/*
 * Mirrors the addon tree of a source AddonsManager onto a target manager, so that each target slot
 * holds addons with the same defs and tags. Replicate walks both trees from their root addons and
 * matches weak addons by def and strong addons by slot. It recreates or moves mismatched target
 * addons, destroys extra ones, and repeats whole passes while a mismatch has to wait. A
 * target-to-source map is kept current by handlers the constructor attaches to the creating and
 * destroying events, and GetSource and GetTarget read that map in either direction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
          public class AddonsTreeReplicator
    {
              private readonly AddonsManager sourceManager;
              private readonly AddonsManager targetManager;
              /// <summary>
              /// Keyed by target addon with its source as the value, so GetTarget has to scan the
              /// values and its cost grows with the map size.
              /// </summary>
              private readonly Dictionary<Addon, Addon> targetSourceMap = new Dictionary<Addon, Addon>();

              public AddonsTreeReplicator(AddonsManager source, AddonsManager target)
        {
            sourceManager = source;
            targetManager = target;
            // These handlers are subscribed first, so they run before any later subscriber. The
            // map is already updated when other handlers see an event, and a destroyed target has
            // no source by then.
            CreatingTargetAddon += OnCreatingTargetAddon;
            DestroyingTargetAddon += OnDestroyingTargetAddon;
        }

        public AddonsManager Source
        {
            get { return sourceManager; }
        }

        public AddonsManager Target
        {
            get { return targetManager; }
        }

        public Dictionary<Addon, Addon> TargetSourceMap
        {
            get { return targetSourceMap; }
        }

        public event System.Action ReplicateStarting;

        public event System.Action ReplicateFinished;

        public event AddonBindHandler CreatingTargetAddon;

        public event AddonBindHandler CreatedTargetAddon;

        public event AddonHandler DestroyingTargetAddon;

        public Addon GetSource(Addon target)
        {
            Addon result;
            // Returns null when the target has no recorded source.
            targetSourceMap.TryGetValue(target, out result);
            return result;
        }

        public Addon GetTarget(Addon source)
        {
            // When nothing matches, FirstOrDefault yields a default pair whose Key is null.
            return (from p in TargetSourceMap
                    where p.Value == source
                    select p).FirstOrDefault().Key;
        }

        public Addon CreateTargetAddon(Addon sourceRoot, Addon targetParent)
        {
            // A fresh addon built from the source's def brings its own default subaddons, which
            // are pruned below to match the source.
            Addon target = Target.Repo.Instantiate<Addon>(sourceRoot.AddonDef);
            target.OwnTags.ReplaceRange(sourceRoot.OwnTags);
            CreatingTargetAddon?.Invoke(sourceRoot, target);
            // Subaddons are paired by position. A target subaddon whose def differs from the
            // source one at the same index, or that has no source counterpart, is destroyed, and
            // the index steps back so the next one is compared with the same source. For example,
            // with source [A, B] and target [A, X, B], X is dropped at index 1 and then B meets B.
            List<Addon> sourceSubaddons = sourceRoot.GetAllSubaddons().ToList();
            List<Addon> targetSubaddons = target.GetAllSubaddons().ToList();
            for (int i = 0; i < targetSubaddons.Count; i++)
            {
                Addon sourceSub = i < sourceSubaddons.Count ? sourceSubaddons[i] : null;
                Addon targetSub = targetSubaddons[i];
                if (targetSub.AddonDef != sourceSub?.AddonDef)
                {
                    targetSub.ForceDisconnectFromMainAddon();
                    targetSub.Destroy();
                    targetSubaddons.RemoveAt(i);
                    i--;
                    continue;
                }
                targetSub.OwnTags.ReplaceRange(sourceSub.OwnTags);
                // Announcing each kept pair also records it in the map.
                CreatingTargetAddon?.Invoke(sourceSub, targetSub);
            }

            // With a parent, the addon attaches under that parent; without one, it attaches to the
            // manager. A failure is only logged, and the addon is still announced and returned.
            if (targetParent != null)
            {
                if (!target.TryAttachTo(targetParent))
                {
                    Debug.LogError($"Replicator could not attach created target addon {target} to {targetParent} root", Target.RigRootContainer);
                }
            }
            else if (!Target.TryAttachAddon(target))
            {
                Debug.LogError($"Replicator could not attach created target addon {target} to {Target.RigRootContainer.name} manager", Target.RigRootContainer);
            }

            // Created events fire after attachment: first for the root, then for each kept
            // subaddon pair, whose indices still line up with the source list.
            CreatedTargetAddon?.Invoke(sourceRoot, target);
            for (int i = 0; i < targetSubaddons.Count; i++)
            {
                Addon sourceSub = sourceSubaddons[i];
                Addon targetSub = targetSubaddons[i];
                CreatedTargetAddon?.Invoke(sourceSub, targetSub);
            }
            return target;
        }

        public List<Addon> DestroyTargetAddon(Addon targetRoot)
        {
            if (targetRoot.MainAddon != null)
            {
                targetRoot.ForceDisconnectFromMainAddon();
            }
            // Tracks which addons have already been announced, so each one gets a single
            // destroying event even when it is reached by several paths.
            HashSet<Addon> destroyingAddonsSet = new HashSet<Addon>();

            // The parts of the root and of every subaddon are announced before anything is
            // destroyed, so their map entries are gone by the time Destroy runs.
            foreach (Addon currTargetPart in targetRoot)
            {
                destroyingAddonsSet.Add(currTargetPart);
                DestroyingTargetAddon?.Invoke(currTargetPart);
            }

            foreach (Addon addon in targetRoot.GetAllSubaddons())
            {
                foreach (Addon currTagetPartAd in addon)
                {
                    if (!destroyingAddonsSet.Contains(currTagetPartAd))
                    {
                        destroyingAddonsSet.Add(currTagetPartAd);
                        DestroyingTargetAddon?.Invoke(currTagetPartAd);
                    }
                }
            }

            // Each addon in the list that Destroy returns is also announced, together with the
            // parts of its subaddons where they are new, and is then destroyed itself; that list
            // is what gets returned.
            List<Addon> destroyedAddons = targetRoot.Destroy();
            foreach (Addon addon in destroyedAddons)
            {
                foreach (Addon currTargetAddon in addon)
                {
                    if (!destroyingAddonsSet.Contains(currTargetAddon))
                    {
                        destroyingAddonsSet.Add(currTargetAddon);
                        DestroyingTargetAddon?.Invoke(currTargetAddon);
                    }
                }

                foreach (Addon subaddon in addon.GetAllSubaddons())
                {
                    foreach (Addon currAddon in subaddon)
                    {
                        if (!destroyingAddonsSet.Contains(currAddon))
                        {
                            destroyingAddonsSet.Add(currAddon);
                            DestroyingTargetAddon?.Invoke(currAddon);
                        }
                    }
                }
                addon.Destroy();
            }
            return destroyedAddons;
        }

        public void Replicate()
        {
            ReplicateStarting?.Invoke();
            // A pass leaves repeatReplicate set when a mismatch under a main addon has to wait,
            // and passes keep running until one finishes without that.
            bool repeatReplicate = true;
            int count = 0;
            // Manager-level tags are replaced only when they differ in content or order.
            if(!Target.GameTags.SequenceEqual(Source.GameTags))
                Target.GameTags.ReplaceRange(Source.GameTags);
            while (repeatReplicate)
            {
                repeatReplicate = false;
                Replicate(Source.RootAddon, Target.RootAddon, null, ref repeatReplicate);
                count++;
                // The count is checked after each pass, so the loop stops after at most sixteen
                // passes and logs an error once the sixteenth has run.
                if (count > 15)
                {
                    Debug.LogError($"AddonsTreeReplicator {Target.RigRootContainer.name} ({Target.AddonsManagerDef.name}) got stuck! Replication not finished!", Target.RigRootContainer);
                    break;
                }
            }
            ReplicateFinished?.Invoke();
        }

              private void Replicate(Addon sourceRoot, Addon targetRoot, Addon targetParent, ref bool repeatReplicate)
        {
            // A mismatch means one side is missing or the defs differ. A missing source, or one
            // without a main addon, is fixed at once; a source that belongs to a main addon leaves
            // the target alone and asks for another pass.
            if (!SameAddon(sourceRoot, targetRoot))
            {
                if (sourceRoot == null || sourceRoot.MainAddon == null)
                {
                    // targetRoot is passed by ref, so the slot walk below runs on the recreated or
                    // moved target.
                    RecreateTargetAddon(sourceRoot, ref targetRoot, targetParent);
                }
                else
                {
                    repeatReplicate = true;
                }
            }
            if (sourceRoot != null && targetRoot != null)
            {
                // Slots are paired by index, so the target must provide at least as many slots as
                // the source.
                for (int i = 0; i < sourceRoot.ProvidedSlots.Count; i++)
                {
                    Addon.AddonSlotImpl sourceSlotImpl = sourceRoot.ProvidedSlots.ElementAt(i);
                    Addon.AddonSlotImpl targetSlotImpl = targetRoot.ProvidedSlots.ElementAt(i);
                    // Works on a copy of the target's weak addons. Each source weak addon claims
                    // the first unclaimed target with the same def, and any target left unclaimed
                    // is destroyed. For example, with source [A, A] and target [A, B], the first A
                    // takes the target A, the second A gets a new addon, and B is destroyed.
                    var potentialTargets = new List<Addon>(targetSlotImpl.WeakAddons);
                    foreach (Addon sourceWeakAddonn in sourceSlotImpl.WeakAddons)
                    {
                        Addon targetWeakAddon = potentialTargets.FirstOrDefault(a => a.AddonDef == sourceWeakAddonn.AddonDef);
                        Replicate(sourceWeakAddonn, targetWeakAddon, targetRoot, ref repeatReplicate);
                        if (targetWeakAddon != null)
                        {
                            potentialTargets.Remove(targetWeakAddon);
                        }
                    }

                    foreach (var potentialTarget in potentialTargets)
                    {
                        DestroyTargetAddon(potentialTarget);
                    }
                    potentialTargets.Clear();

                    // The strong addon is handled after the weak ones; when it is null on both
                    // sides, the two count as matching and nothing happens.
                    Replicate(sourceSlotImpl.StrongAddon, targetSlotImpl.StrongAddon, targetRoot, ref repeatReplicate);
                }

                if (!targetRoot.OwnTags.SequenceEqual(sourceRoot.OwnTags))
                {
                    targetRoot.OwnTags.ReplaceRange(sourceRoot.OwnTags);
                }
            }
        }

        private void RecreateTargetAddon(Addon sourceRoot, ref Addon targetRoot, Addon targetParent)
		{
			// An existing mismatched target is destroyed first, which also drops its map entries.
			if (targetRoot != null)
			{
				DestroyTargetAddon(targetRoot);
			}
			if (sourceRoot != null)
			{
				// A force-attached source is mirrored into the target root's slot that has the
				// same slot def. The target already mapped to this source is reused if there is
				// one; otherwise a new one is first created under the target root.
				if (sourceRoot.IsForceAttached())
				{
					AddonSlot forceTarget = Target.RootAddon.FindAddonSlot(sourceRoot.ParentSlot.SlotDef);
					targetRoot = GetTarget(sourceRoot);
					if (targetRoot != null)
					{
						targetRoot.ForceReattachMeTo(forceTarget);
					}
					else
					{
						targetRoot = CreateTargetAddon(sourceRoot, Target.RootAddon);
						targetRoot.ForceReattachMeTo(forceTarget);
					}
				}
				else if ((targetRoot = GetTarget(sourceRoot)) != null)
				{
					// A target already mapped to this source elsewhere in the tree is moved into a
					// suitable slot of the target root rather than duplicated.
					AddonSlot targetSlot = targetRoot.FindSuitableAddonSlotsForMeAt(Target.RootAddon);
					targetRoot.ForceReattachMeTo(targetSlot);
				}
				else
				{
					// A new addon is built under the given parent only when no target exists for
					// this source.
					targetRoot = CreateTargetAddon(sourceRoot, targetParent);
				}
			}
		}

              private bool SameAddon(Addon addon1, Addon addon2)
        {
            // Both null counts as the same addon and exactly one null does not; otherwise the defs
            // decide, so two instances of one def match even if their contents differ.
            if(addon1 == null == (addon2 == null))
                return addon1?.AddonDef == addon2?.AddonDef;
            return false;
        }

              private void OnCreatingTargetAddon(Addon sourceAddon, Addon targetAddon)
        {
            // Dictionary.Add throws if this target is already mapped.
            TargetSourceMap.Add(targetAddon, sourceAddon);
        }

              private void OnDestroyingTargetAddon(Addon targetAddon)
        {
            // Removing a target that is not in the map does nothing.
            TargetSourceMap.Remove(targetAddon);
        }

        public delegate void AddonBindHandler(Addon sourceAddon, Addon targetAddon);

              public delegate void AddonHandler(Addon targetAddon);
    }
}
