/*
 * Checks GameTagsList with tag defs created in memory. It covers duplicate tags being dropped,
 * exclusive tags being refused by Add but replacing the other tag on Merge or in
 * ReplaceExistingExclusive mode, and type queries matching subtypes. It also checks
 * HasTagsEventFilterDef passing on any one of its tags and a single Changed event for a full
 * replace.
 */
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;
using Xunit;

namespace Tests.Common
{
    public class GameTagsListTests
    {
        private static T Tag<T>(string name) where T : GameTagDef
        {
            var tag = ScriptableObject.CreateInstance<T>();
            tag.name = name;
            return tag;
        }

        [Fact]
        public void AnExclusiveTagIsRefusedByAddButTakesTheOthersPlaceOnMerge()
        {
            var male = Tag<GenderTagDef>("Male");
            var female = Tag<GenderTagDef>("Female");
            var weapon = Tag<ItemTypeTagDef>("Weapon");
            var armour = Tag<ItemTypeTagDef>("Armour");
            var tags = new GameTagsList(new GameTagDef[] { male, weapon, armour, weapon });

            // The repeated weapon is dropped and the first order is kept.
            Assert.Equal(new GameTagDef[] { male, weapon, armour }, tags);

            tags.Add(female);
            // Female is refused because male, another GenderTagDef, is already there; the two
            // ItemTypeTagDefs sit side by side.
            Assert.Equal(new GameTagDef[] { male, weapon, armour }, tags);

            tags.Merge(female);
            // Merge removes male and appends female at the end.
            Assert.Equal(new GameTagDef[] { weapon, armour, female }, tags);

            tags.Add(male, GameTagAddMode.ReplaceExistingExclusive);
            Assert.Equal(new GameTagDef[] { weapon, armour, male }, tags);
        }

        [Fact]
        public void TypeQueriesMatchSubtypesAndATagFilterPassesOnAnyOfItsTags()
        {
            var weapon = Tag<ItemTypeTagDef>("Weapon");
            var metal = Tag<ItemMaterialTagDef>("Metal");
            var male = Tag<GenderTagDef>("Male");
            var tags = new GameTagsList(new GameTagDef[] { male, metal });

            // Asking for ItemTypeTagDef returns the ItemMaterialTagDef, so subtypes match the
            // query.
            Assert.Equal(new ItemTypeTagDef[] { metal }, tags.FindTagsOfType<ItemTypeTagDef>());
            Assert.Same(male, tags.FirstOrDefault<CustomizationTagDef>());

            var filter = ScriptableObject.CreateInstance<HasTagsEventFilterDef>();
            filter.Tags = new GameTagDef[] { weapon, metal };
            // The filter passes because metal is in the list, even though weapon is not.
            Assert.True(filter.ShouldPlayEvent(new SimpleTagsEventContext(tags)));
            filter.Tags = new GameTagDef[] { weapon };
            Assert.False(filter.ShouldPlayEvent(new SimpleTagsEventContext(tags)));
        }

        [Fact]
        public void ReplacingTheTagsWithNoneTellsTheListenersOnce()
        {
            var tags = new GameTagsList(new GameTagDef[] { Tag<GenderTagDef>("Male") });
            int changes = 0;
            tags.Changed += () => changes++;

            tags.ReplaceRange(new GameTagDef[0]);
            Assert.Empty(tags);
            // Emptying the list raises Changed exactly once.
            Assert.Equal(1, changes);
        }
    }
}
