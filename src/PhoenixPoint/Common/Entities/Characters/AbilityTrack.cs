/*
 * Keeps an ordered array of ability slots in which level N is the slot at index N-1, and links
 * every slot back to the track it belongs to. The constructors and the post-read callback each set
 * that back-link, so a slot can reach its track after it is built or loaded.
 * CreatePersonalAbilityTrack fills a new track at random. It uses ability defs that carry the
 * personal progression tag, optionally narrowed by a filter, and places each chosen ability in a
 * random empty slot. GetAbilityLevel turns a slot back into its 1-based level, and the
 * availability and prerequisite queries build on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace PhoenixPoint.Common.Entities.Characters
{
    [SerializeType]
    public class AbilityTrack
    {
        // Milestones ordered by level
        [SerializeMember] public readonly AbilityTrackSlot[] AbilitiesByLevel;

        [SerializeMember] public readonly AbilityTrackSource Source;

        /// <summary>
        /// The def's array is passed on without a copy, so this track shares the def's slot objects
        /// and becomes their back-link.
        /// </summary>
        public AbilityTrack(AbilityTrackDef def, AbilityTrackSource source) : this(def.AbilitiesByLevel, source)
        {
        }

        public AbilityTrack(AbilityTrackSlot[] abilities, AbilityTrackSource source)
        {
            AbilitiesByLevel = abilities;
            Source = source;

            foreach (AbilityTrackSlot slot in abilities)
            {
                slot.SetAbilityTrack(this);
            }
        }

        public AbilityTrackSlot GetAbilitySlotForLevel(int level)
        {
            // Levels are 1-based: with 7 slots, level 7 returns index 6, while level 0, negative
            // levels or level 8 return null.
            if (level > 0 && level <= AbilitiesByLevel.Length)
                return AbilitiesByLevel[level - 1];

            return null;
        }

        public bool IsAbilitySlotAvailable(AbilityTrackSlot slot, int level)
        {
            // A slot that is not in this track has level 0, so it counts as available at any level
            // of 0 or more.
            return GetAbilityLevel(slot) <= level;
        }

        public int GetAbilityLevel(AbilityTrackSlot slot)
        {
            int index = -1;

            for (int i = 0; i < AbilitiesByLevel.Length; i++)
            {
                // Slots are matched by reference, not by content.
                if (slot == AbilitiesByLevel[i])
                {
                    index = i;
                    break;
                }
            }

            // Not found gives -1 + 1 = 0; a slot found at index 2 gives level 3.
            return index + 1;
        }

        public AbilityTrackSlot GetRequiredAbilitySlot(AbilityTrackSlot slot)
        {
            if (!slot.RequiresPrevAbility)
                return null;

            // Starts at the slot one level below the given one: for level 4 that is i = 2, which
            // is level 3. It walks down to the nearest slot that has an ability and skips empty
            // ones. For a slot outside the track, i starts at -2 and nothing is returned.
            for (int i = GetAbilityLevel(slot) - 1 - 1; i >= 0; i--)
            {
                AbilityTrackSlot prevSlot = AbilitiesByLevel[i];
                if (prevSlot?.Ability != null)
                    return prevSlot;
            }

            return null;
        }

        public static AbilityTrack CreatePersonalAbilityTrack(IEnumerable<GameTagDef> abilityFilter, int trackLength, int abilitiesCount)
        {
            var repo = GameUtl.GameComponent<DefRepository>();

            SkillTagDef basicFilter = GameUtl.GameComponent<SharedData>().SharedGameTags.PersonalProgressionTag;
            List<TacticalAbilityDef> abilities = null;

            var abilityDefs = repo.GetAllDefs<TacticalAbilityDef>()
                .Where(p => p.CharacterProgressionData != null && p.CharacterProgressionData.PersonalTrackTags.Contains(basicFilter));

            if (abilityFilter.Any())
            {
                // Every personal tag of an ability must be in the filter. Because each candidate
                // already carries the basic tag, a filter that lacks that tag leaves no
                // candidates.
                abilityDefs = abilityDefs
                    .Where(p => p.CharacterProgressionData.PersonalTrackTags.All(tag => abilityFilter.Contains(tag)));
            }

            // Copied into a list so that chosen abilities can be removed and none is picked twice.
            abilities = abilityDefs.ToList();

            List<AbilityTrackSlot> abilitiesByLevel = new List<AbilityTrackSlot>();
            for (int i = 0; i < trackLength; i++)
            {
                abilitiesByLevel.Add(new AbilityTrackSlot());
            }

            // Holds the same slot objects as abilitiesByLevel; it only tracks which of them are
            // still unfilled.
            List<AbilityTrackSlot> emptyAbilities = new List<AbilityTrackSlot>(abilitiesByLevel);

            for (int i = 0; i < abilitiesCount; i++)
            {
                // When the candidates run out, the slot is still used up but is given a null
                // ability, so it stays empty.
                TacticalAbilityDef ability = abilities.Count > 0 ? abilities.GetRandomElement() : null;
                _ = abilities.Remove(ability);

                AbilityTrackSlot slot = emptyAbilities.GetRandomElement();
                _ = emptyAbilities.Remove(slot);

                slot.Ability = ability;
            }

            return new AbilityTrack(abilitiesByLevel.ToArray(), AbilityTrackSource.Personal);
        }

        /// <summary>
        /// Leaves both fields unset; once deserialization has read them, OnDeserialized restores
        /// the slot back-links.
        /// </summary>
        private AbilityTrack()
        {
        }

        /// <summary>
        /// The slot's back-link is not a serialized member, so it is rebuilt here after reading.
        /// </summary>
        [SerializeCallback(Kind = SerializationCallback.PostRead)]
        private void OnDeserialized(SerializedObjectData serObj)
        {
            foreach (var slot in AbilitiesByLevel)
            {
                slot.SetAbilityTrack(this);
            }
        }
    }
}
