/*
 * Keeps a record of the preferred gear of human soldiers and, after a mission, trims each survivor
 * back to that gear and refills the gaps. RecordPreferredLoadout snapshots a soldier's armour,
 * equipment and inventory lists. PostMissionReplenish then makes two passes over the squad. The
 * first pass strips every item that is not in a soldier's record into a pool of extras shared by
 * the squad. The second pass restores missing items from that pool, then the mission rewards, then
 * faction storage, and the leftover extras are added to the rewards. GetMissingItems reports what
 * recorded soldiers still lack, and FreeRestore makes restoring copy the record without taking
 * anything from these sources.
 */
using System.Linq;

namespace PhoenixPoint.Geoscape.Entities
{
    [global::Base.Serialization.General.SerializeType]
    public class PostmissionReplenishManager
    {
        /// <summary>
        /// Preferred loadout per soldier, saved with the game. Entries are only added for human
        /// characters. An entry is dropped when the soldier is found dead after a mission or when
        /// RemoveLoadout is called.
        /// </summary>
        [global::Base.Serialization.General.SerializeMember]
        private global::System.Collections.Generic.Dictionary<global::PhoenixPoint.Geoscape.Entities.GeoCharacter, global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout> _preferredLoadouts = new global::System.Collections.Generic.Dictionary<global::PhoenixPoint.Geoscape.Entities.GeoCharacter, global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout>();

        /// <summary>
        /// When true, RestoreList replaces each list with the recorded items outright instead of
        /// searching extras, rewards and storage, so none of those sources is drawn on.
        /// </summary>
        [global::Base.Serialization.General.SerializeMember]
        public bool FreeRestore;

        /// <summary>
        /// Snapshots the soldier's current gear as the preferred loadout. A new snapshot is taken
        /// only when no record exists or when IsChanged reports a difference, so calling this again
        /// with unchanged gear keeps the existing record. The first snapshot for a soldier is
        /// flagged so that the Loadout constructor logs it.
        /// </summary>
        public void RecordPreferredLoadout(global::PhoenixPoint.Geoscape.Entities.GeoCharacter character)
        {
            if (!character.ClassDef.IsHuman)
            {
                return;
            }
            bool firstTime = false;
            if (_preferredLoadouts.ContainsKey(character))
            {
                if (!_preferredLoadouts[character].IsChanged(character))
                {
                    return;
                }
            }
            else
            {
                firstTime = true;
            }
            // The indexer both inserts a first record and overwrites a changed one.
            _preferredLoadouts[character] = new global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout(character, firstTime);
        }

        /// <summary>
        /// Forgets the soldier's record. Dictionary.Remove ignores a character that has no record,
        /// and non-humans are skipped outright.
        /// </summary>
        public void RemoveLoadout(global::PhoenixPoint.Geoscape.Entities.GeoCharacter character)
        {
            if (!character.ClassDef.IsHuman)
            {
                return;
            }
            _preferredLoadouts.Remove(character);
        }

        /// <summary>
        /// Both passes must run in this order. The first pass strips extras from every living
        /// soldier before any restoring starts, so an item one soldier picked up can fill a gap in
        /// a teammate's record. missionRewards is changed in place: items are popped from it while
        /// restoring, and every unclaimed extra is added to it at the end. Faction storage is drawn
        /// on as well.
        /// </summary>
        public void PostMissionReplenish(global::System.Collections.Generic.IEnumerable<global::PhoenixPoint.Geoscape.Entities.GeoCharacter> squad, ref global::PhoenixPoint.Geoscape.Entities.ItemStorage missionRewards, global::PhoenixPoint.Geoscape.Levels.GeoFaction faction)
        {
            // Trimmed working loadout for each living human soldier, or null for a soldier who had
            // no record yet.
            global::System.Collections.Generic.Dictionary<global::PhoenixPoint.Geoscape.Entities.GeoCharacter, global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout> returnedLoadouts = new global::System.Collections.Generic.Dictionary<global::PhoenixPoint.Geoscape.Entities.GeoCharacter, global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout>();
            // Pool of stripped items shared across the whole squad; restoring takes from it before
            // any other source.
            global::System.Collections.Generic.List<global::PhoenixPoint.Geoscape.Entities.GeoItem> extraItems = new global::System.Collections.Generic.List<global::PhoenixPoint.Geoscape.Entities.GeoItem>();
            foreach (global::PhoenixPoint.Geoscape.Entities.GeoCharacter character in squad)
            {
                if (!character.ClassDef.IsHuman)
                {
                    continue;
                }
                // A dead soldier loses the record, and that soldier's items are neither stripped
                // nor restored.
                if (!character.IsAlive)
                {
                    global::UnityEngine.Debug.Log(string.Format("Removing preferred loadout of '{0}' due to death:", character));
                    RemoveLoadout(character);
                    continue;
                }
                // Trims the soldier's current lists against the record and moves surplus items
                // into extraItems.
                returnedLoadouts[character] = RemoveExtra(character, ref extraItems);
            }
            foreach (global::PhoenixPoint.Geoscape.Entities.GeoCharacter character in squad)
            {
                // Uses the same filter as the first pass, so every character that reaches the
                // lookup below has an entry in returnedLoadouts.
                if (character.ClassDef.IsHuman && character.IsAlive)
                {
                    global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout loadout = returnedLoadouts[character];
                    // Null means the soldier had no record. RemoveExtra has just recorded the
                    // current gear, so nothing is restored for this soldier this time.
                    if (loadout == null)
                    {
                        continue;
                    }
                    // The record exists here because RemoveExtra returns a non-null loadout only
                    // for recorded soldiers.
                    RestoreLoadout(_preferredLoadouts[character], ref loadout, ref extraItems, ref missionRewards, faction, character);
                    // Writes the trimmed and refilled lists back onto the soldier.
                    character.SetItems(loadout._armourItems, loadout._equipmentItems, loadout._inventoryItems, false);
                }
            }
            // Whatever no soldier reclaimed ends up in the mission rewards. Example: a soldier
            // returns with a second rifle beyond the one recorded, and no teammate's record lacks
            // a rifle, so that rifle is added here.
            missionRewards.AddItems(extraItems);
        }

        /// <summary>
        /// Reports recorded soldiers whose current gear falls short of their record. It covers
        /// every stored record, not just a given squad. Each list is checked with the private
        /// overload, and soldiers who lack nothing are left out, so an empty result means every
        /// record is met.
        /// </summary>
        public global::System.Collections.Generic.List<PostmissionReplenishManager.MissingItems> GetMissingItems()
        {
            global::System.Collections.Generic.List<PostmissionReplenishManager.MissingItems> result = new global::System.Collections.Generic.List<global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.MissingItems>();
            foreach (var loadoutEntry in _preferredLoadouts)
            {
                global::PhoenixPoint.Geoscape.Entities.GeoCharacter character = loadoutEntry.Key;
                global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout preferred = loadoutEntry.Value;
                global::System.Collections.Generic.List<global::PhoenixPoint.Common.Entities.Items.ItemDef> missingEquipmentItems = this.GetMissingItems(preferred._equipmentItems, character.EquipmentItems);
                global::System.Collections.Generic.List<global::PhoenixPoint.Common.Entities.Items.ItemDef> missingInventoryItems = this.GetMissingItems(preferred._inventoryItems, character.InventoryItems);
                global::System.Collections.Generic.List<global::PhoenixPoint.Common.Entities.Items.ItemDef> missingArmorItems = this.GetMissingItems(preferred._armourItems, character.ArmourItems);
                if (missingEquipmentItems.Any() || missingInventoryItems.Any() || missingArmorItems.Any())
                {
                    result.Add(new global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.MissingItems()
                    {
                        Character = character,
                        MissingArmourItems = missingArmorItems,
                        MissingEquipmentItems = missingEquipmentItems,
                        MissingInventoryItems = missingInventoryItems
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a working Loadout built from the soldier's current gear, with items that are not
        /// in the record moved into extraItems. A soldier without a record is logged as a possible
        /// old save, gets the current gear recorded, and null is returned, so PostMissionReplenish
        /// leaves that soldier as is.
        /// </summary>
        private PostmissionReplenishManager.Loadout RemoveExtra(global::PhoenixPoint.Geoscape.Entities.GeoCharacter character, ref global::System.Collections.Generic.List<global::PhoenixPoint.Geoscape.Entities.GeoItem> extraItems)
        {
            if (!_preferredLoadouts.ContainsKey(character))
            {
                global::UnityEngine.Debug.LogError(string.Format("RemoveExtra called for character outside the recorded loadouts {0}, possibly old save", character));
                this.RecordPreferredLoadout(character);
                return null;
            }
            global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout preferred = _preferredLoadouts[character];
            // Starts from copies of the soldier's current lists, which the per-list overload then
            // trims.
            global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout result = new global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout(character);
            this.RemoveExtra(preferred._equipmentItems, ref result._equipmentItems, ref extraItems, character);
            this.RemoveExtra(preferred._inventoryItems, ref result._inventoryItems, ref extraItems, character);
            this.RemoveExtra(preferred._armourItems, ref result._armourItems, ref extraItems, character);
            return result;
        }

        /// <summary>
        /// Matches current items to recorded ones by ItemDef, one to one, and moves each unmatched
        /// current item from currentItems into extraItems. Example: recorded [Rifle, Medkit],
        /// current [Rifle, Rifle, Grenade]. The first Rifle claims the recorded Rifle, while the
        /// second Rifle and the Grenade find no unclaimed match and become extras, leaving current
        /// [Rifle].
        /// </summary>
        private void RemoveExtra(global::System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem> preferredItemsList, 
            ref System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem> currentItems, 
            ref System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem> extraItems,
            global::PhoenixPoint.Geoscape.Entities.GeoCharacter debugRemoveLater)
        {
            // Working copy of the record, so that claimed entries can be removed without touching
            // the stored loadout; this is what makes duplicates count one by one.
            global::System.Collections.Generic.List<global::PhoenixPoint.Geoscape.Entities.GeoItem> preferredItems = new global::System.Collections.Generic.List<global::PhoenixPoint.Geoscape.Entities.GeoItem>();
            preferredItems.AddRange(preferredItemsList);
            // Iterating a copy lets the loop remove from currentItems without shifting the indices
            // it walks.
            global::System.Collections.Generic.List<global::PhoenixPoint.Geoscape.Entities.GeoItem> currentItemsCopy = new global::System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem>();
            currentItemsCopy.AddRange(currentItems);
            for (int i = 0; i < currentItemsCopy.Count; i++) 
            {
                global::PhoenixPoint.Geoscape.Entities.GeoItem item = currentItemsCopy[i];
                global::PhoenixPoint.Geoscape.Entities.GeoItem preferredItem = preferredItems.Where(s => s.ItemDef == item.ItemDef).FirstOrDefault();
                if (preferredItem != null)
                {
                    // Each recorded entry can be claimed by only one current item.
                    preferredItems.Remove(preferredItem);
                }
                else
                {
                    extraItems.Add(item);
                    currentItems.Remove(item);
                    global::UnityEngine.Debug.Log(string.Format("REPLENISHMENT: removing {0} from {1}", item, debugRemoveLater.DisplayName));
                }
            }
        }

        /// <summary>
        /// Refills the three lists of the working loadout from the record, in the order equipment,
        /// inventory, armour. extraItems and missionRewards are shared by the whole squad, so
        /// soldiers handled earlier get first pick.
        /// </summary>
        private void RestoreLoadout(global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout preferredLoadout, ref global::PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager.Loadout currentLoadout, ref System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem> extraItems, ref PhoenixPoint.Geoscape.Entities.ItemStorage missionRewards, global::PhoenixPoint.Geoscape.Levels.GeoFaction faction, global::PhoenixPoint.Geoscape.Entities.GeoCharacter debugRemoveLater)
        {
            this.RestoreList(preferredLoadout._equipmentItems, ref currentLoadout._equipmentItems, ref extraItems, ref missionRewards, faction, debugRemoveLater);
            this.RestoreList(preferredLoadout._inventoryItems, ref currentLoadout._inventoryItems, ref extraItems, ref missionRewards, faction, debugRemoveLater);
            this.RestoreList(preferredLoadout._armourItems, ref currentLoadout._armourItems, ref extraItems, ref missionRewards, faction, debugRemoveLater);
        }

        /// <summary>
        /// Brings currentItems up to the recorded list. Recorded items are matched one to one by
        /// ItemDef against a copy of the current items. Each unmatched item is looked for first in
        /// the squad's extras, then in the mission rewards, then in faction storage. preferredItems
        /// is the stored record's own list, so the removal further down changes the saved preferred
        /// loadout.
        /// </summary>
        private void RestoreList(System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem> preferredItems, ref System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem> currentItems, 
            ref System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem> extraItems, ref PhoenixPoint.Geoscape.Entities.ItemStorage missionRewards, 
            global::PhoenixPoint.Geoscape.Levels.GeoFaction faction, global::PhoenixPoint.Geoscape.Entities.GeoCharacter debugRemoveLater)
        {
            // Free restore skips all matching and sourcing: the list becomes exactly the recorded
            // items.
            if (FreeRestore)
            {
                currentItems.Clear();
                currentItems.AddRange(preferredItems);
                global::UnityEngine.Debug.Log("REPLENISHMENT: restoring all items for free to " + debugRemoveLater.DisplayName);
                return;
            }
            // This copy is used only to claim matches. Additions go to currentItems, so an item
            // added in this loop is never matched against a later recorded entry.
            global::System.Collections.Generic.List<global::PhoenixPoint.Geoscape.Entities.GeoItem> currentItemsCopy = new global::System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem>();
            currentItemsCopy.AddRange(currentItems);
            for (int i = 0; i < preferredItems.Count; i++)
            {
                global::PhoenixPoint.Geoscape.Entities.GeoItem item = preferredItems[i];
                // do nothing if we already have it
                global::PhoenixPoint.Geoscape.Entities.GeoItem preferredItem = currentItemsCopy.Where(s => s.ItemDef == item.ItemDef).FirstOrDefault();
                if (preferredItem != null)
                {
                    currentItemsCopy.Remove(preferredItem);
                    continue;
                }

                // check whether we can recover item
                global::PhoenixPoint.Geoscape.Entities.GeoItem extraItem = extraItems.Where(s => s.ItemDef == item.ItemDef).FirstOrDefault();
                // from extra items returned from this mission
                if (extraItem != null)
                {
                    // The extra is moved, not duplicated, so no other soldier can take it too.
                    currentItems.Add(extraItem);
                    extraItems.Remove(extraItem);
                    global::UnityEngine.Debug.Log(string.Format("REPLENISHMENT: restoring {0} from  extra items to {1}", extraItem, debugRemoveLater.DisplayName));
                }
                // from mission loot
                else if (missionRewards.Items.ContainsKey(item.ItemDef))
                {
                    // PopItem takes one item of this ItemDef out of the rewards; ContainsKey is
                    // checked before it.
                    global::PhoenixPoint.Geoscape.Entities.GeoItem extraitem = missionRewards.PopItem(item.ItemDef);
                    currentItems.Add(extraitem);
                    global::UnityEngine.Debug.Log(string.Format("REPLENISHMENT: restoring {0} from mission rewards to {1}", item, debugRemoveLater.DisplayName));
                }
                // from reserves
                else if (faction.ItemStorage.Items.ContainsKey(item.ItemDef))
                {
                    // Last source: the faction's stored items, taken one at a time the same way.
                    global::PhoenixPoint.Geoscape.Entities.GeoItem storageitem = faction.ItemStorage.PopItem(item.ItemDef);
                    currentItems.Add(storageitem);
                    global::UnityEngine.Debug.Log(string.Format("REPLENISHMENT: restoring {0} from storage to {1}", item, debugRemoveLater.DisplayName));
                }
                else 
                {
                    global::UnityEngine.Debug.Log(string.Format("REPLENISHMENT: cannot restore {0} to {1} by any means!", item, debugRemoveLater.DisplayName));
                    // Drops the entry from the preferred loadout when the faction cannot
                    // manufacture the item; one it can make, or only cannot afford now, stays
                    // preferred, so it is listed as missing and the replenish screen offers it.
                    if (item.ItemDef.CanManufacture(faction) is not (global::PhoenixPoint.Common.Entities.Items.ItemManufacturing.ManufactureFailureReason.None or global::PhoenixPoint.Common.Entities.Items.ItemManufacturing.ManufactureFailureReason.NotEnoughResources))
                    {
                        // RemoveAt together with the decrement keeps i on the element that moved
                        // into this slot. Example: with recorded [A, B, C] and B dropped at i = 1,
                        // C shifts to index 1, and the decrement makes the next pass read it.
                        preferredItems.RemoveAt(i);
                        i--;
                        global::UnityEngine.Debug.Log(string.Format("REPLENISHMENT: removing {0} from {1} preferred loadout!", item, debugRemoveLater.DisplayName));
                    }
                }
            }
        }

        /// <summary>
        /// Lists the ItemDefs in preferredItems that currentItems cannot cover. It matches one to
        /// one by ItemDef as RestoreList does, but changes nothing. Example: recorded [Medkit,
        /// Medkit] and current [Medkit] yield [Medkit].
        /// </summary>
        private global::System.Collections.Generic.List<global::PhoenixPoint.Common.Entities.Items.ItemDef> GetMissingItems(System.Collections.Generic.IReadOnlyList<PhoenixPoint.Geoscape.Entities.GeoItem> preferredItems, System.Collections.Generic.IReadOnlyList<PhoenixPoint.Geoscape.Entities.GeoItem> currentItems)
        {
            global::System.Collections.Generic.List<global::PhoenixPoint.Common.Entities.Items.ItemDef> missingItems = new global::System.Collections.Generic.List<global::PhoenixPoint.Common.Entities.Items.ItemDef>();
            global::System.Collections.Generic.List<global::PhoenixPoint.Geoscape.Entities.GeoItem> currentItemsCopy = new global::System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem>();
            currentItemsCopy.AddRange(currentItems);
            for (int i = 0; i < preferredItems.Count; i++)
            {
                global::PhoenixPoint.Geoscape.Entities.GeoItem item = preferredItems[i];
                // do nothing if we already have it
                global::PhoenixPoint.Geoscape.Entities.GeoItem preferredItem = currentItemsCopy.Where(s => s.ItemDef == item.ItemDef).FirstOrDefault();
                if (preferredItem != null)
                {
                    currentItemsCopy.Remove(preferredItem);
                    continue;
                }

                missingItems.Add(item.ItemDef);
            }

            return missingItems;
        }

        /// <summary>
        /// Snapshot of a soldier's three item lists, saved with the game. It serves both as a
        /// stored record and as the working loadout that RemoveExtra and RestoreList edit before it
        /// is passed to SetItems.
        /// </summary>
        [global::Base.Serialization.General.SerializeType]
        private class Loadout
        {
            [global::Base.Serialization.General.SerializeMember]
            public global::System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem> _armourItems = new global::System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem>();

            [global::Base.Serialization.General.SerializeMember]
            public global::System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem> _inventoryItems = new global::System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem>();

            [global::Base.Serialization.General.SerializeMember]
            public global::System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem> _equipmentItems = new global::System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoItem>();

            public Loadout()
            {
            }

            /// <summary>
            /// Copies the character's current list contents into this loadout's own lists;
            /// initialLoadout only controls whether the first snapshot is logged.
            /// </summary>
            public Loadout(global::PhoenixPoint.Geoscape.Entities.GeoCharacter character, bool initialLoadout = false)
            {
                _armourItems.AddRange(character.ArmourItems);
                _equipmentItems.AddRange(character.EquipmentItems);
                _inventoryItems.AddRange(character.InventoryItems);
                if (initialLoadout)
                {
                    global::UnityEngine.Debug.Log(string.Format("Initial preferred loadout of {0}:", character) +
                        "\n armor:'" + string.Join(", ", _armourItems) + "'" +
                        "\n equipment:'" + string.Join(", ", _equipmentItems) + "'" +
                        "\n inventory:'" + string.Join(", ", _inventoryItems) + "'");
                }
            }

            /// <summary>
            /// Compares the record with the character's current lists. Each list is checked
            /// separately, without short-circuiting, so every changed list gets logged.
            /// </summary>
            public bool IsChanged(global::PhoenixPoint.Geoscape.Entities.GeoCharacter character)
            {
                bool armourChanged = FindDifferences(_armourItems, character.ArmourItems, character, "armor");
                bool equipmentChanged = FindDifferences(_equipmentItems, character.EquipmentItems, character, "equipment");
                bool inventoryChanged = FindDifferences(_inventoryItems, character.InventoryItems, character, "inventory");
                return armourChanged || equipmentChanged || inventoryChanged;
            }

            private bool FindDifferences(global::System.Collections.Generic.IReadOnlyList<PhoenixPoint.Geoscape.Entities.GeoItem> oldList, global::System.Collections.Generic.IReadOnlyList<PhoenixPoint.Geoscape.Entities.GeoItem> newList, 
                global::PhoenixPoint.Geoscape.Entities.GeoCharacter character, string listName)
            {
                bool changed = false;
                string log = string.Format("Updating preferred {0} loadout of {1}:", listName, character);

                // Except yields distinct elements under GeoItem's default equality, so both checks
                // compare which items are present, not their counts or order.
                var missingItems = oldList.Except(newList);
                if (missingItems.Any())
                {
                    log += "\n removed:'" + string.Join(", ", missingItems) + "'";
                    changed = true;
                }

                var newItems = newList.Except(oldList);
                if (newItems.Any())
                {
                    log += "\n added:'" + string.Join(", ", newItems) + "'";
                    changed = true;
                }

                if (changed)
                {
                    global::UnityEngine.Debug.Log(log);
                }
                return changed;
            }
        }

        /// <summary>
        /// Result entry of GetMissingItems: a soldier and the ItemDefs missing from each of the
        /// three lists, which start empty.
        /// </summary>
        public class MissingItems
        {
            public global::PhoenixPoint.Geoscape.Entities.GeoCharacter Character;
            public System.Collections.Generic.List<PhoenixPoint.Common.Entities.Items.ItemDef> MissingEquipmentItems = new System.Collections.Generic.List<PhoenixPoint.Common.Entities.Items.ItemDef>();
            public System.Collections.Generic.List<PhoenixPoint.Common.Entities.Items.ItemDef> MissingInventoryItems = new System.Collections.Generic.List<PhoenixPoint.Common.Entities.Items.ItemDef>();
            public System.Collections.Generic.List<PhoenixPoint.Common.Entities.Items.ItemDef> MissingArmourItems = new System.Collections.Generic.List<PhoenixPoint.Common.Entities.Items.ItemDef>();
        }
    }
}
