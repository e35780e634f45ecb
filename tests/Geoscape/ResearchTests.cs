/*
 * Tests the faction research model without a running game. Each test builds its own GeoscapeLevel,
 * one faction and a research database, then adds research defs with a chosen cost and initial
 * state. It then starts the faction's research and drives Update, queueing and gifts directly.
 * Every test adds its defs before StartResearch and reads their runtime entries back through
 * Element, and Dispose tears the level down after each test.
 */
using System;
using System.Collections.Generic;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Cost;
using PhoenixPoint.Geoscape.Entities.Research.Reward;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using Xunit;
using FactionResearch = PhoenixPoint.Geoscape.Entities.Research.Research;

namespace Tests.Geoscape
{
    /// <summary>
    /// Tests in the "GameController" collection don't run in parallel, so only one of their
    /// GeoscapeLevel game objects exists at a time.
    /// </summary>
    [Collection("GameController")]
    public class ResearchTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own level, faction and
        /// database.
        /// </summary>
        private readonly GeoscapeLevel _geoscape = new GeoscapeLevel();
        private readonly GeoFaction _faction;
        private readonly ResearchDbDef _db = ScriptableObject.CreateInstance<ResearchDbDef>();

        public ResearchTests()
        {
            _faction = _geoscape.CreateFaction("Phoenix");
            // A fresh Guid for the database and for each def keeps them distinct in the
            // repository.
            _db.Guid = Guid.NewGuid().ToString();
            _db.Researches = new List<ResearchDef>();
            _geoscape.Defs.Add(_db);
        }

        public void Dispose() => _geoscape.Dispose();

        /// <summary>
        /// Fills every list and requirement container with empty arrays, so research setup never
        /// meets a null here, and resources default to an empty pack. The single initial-state
        /// entry for this faction decides whether the def starts Hidden, Revealed or Unlocked.
        /// </summary>
        private ResearchDef AddResearch(string id, int cost, ResearchState initialState, ResourcePack resources = null)
        {
            var def = ScriptableObject.CreateInstance<ResearchDef>();
            def.name = id;
            def.Id = id;
            def.Guid = Guid.NewGuid().ToString();
            def.Faction = _faction.Def;
            def.ValidForFactions = new List<GeoFactionDef>();
            def.ResearchCost = cost;
            def.Resources = resources ?? new ResourcePack();
            def.RevealRequirements = new ReseachRequirementDefContainer { Container = new ReseachRequirementDefOpContainer[0] };
            def.UnlockRequirements = new ReseachRequirementDefContainer { Container = new ReseachRequirementDefOpContainer[0] };
            def.InvalidatedBy = new ResearchDef[0];
            def.Costs = new ResearchCostDef[0];
            def.Unlocks = new ResearchRewardDef[0];
            def.DiplomacyShift = new DiplomacyRelation[0];
            def.InitialStates = new[] { new ResearchDef.InitialResearchState { Faction = _faction.Def, State = initialState } };
            _db.Researches.Add(def);
            return def;
        }

        // As the faction sets its research up when the level starts.
        private FactionResearch StartResearch()
        {
            // Runs the level-start steps in order: create, initialise, wire the events, then apply
            // each def's initial state.
            _faction.Research = new FactionResearch(_faction);
            _faction.Research.Initialize();
            _faction.Research.WireResearchEvents();
            _faction.Research.ApplyInitalFactionResearches();
            return _faction.Research;
        }

        /// <summary>
        /// Matches by reference, and returns null when the def has no element.
        /// </summary>
        private static ResearchElement Element(FactionResearch research, ResearchDef def)
            => Array.Find(research.AllResearchesArray, r => r.ResearchDef == def);

        [Fact]
        public void EachUpdateAdvancesTheHeadOfTheQueueAndCompletionPaysAndStartsTheNext()
        {
            ResearchDef first = AddResearch("First", 2, ResearchState.Unlocked, new ResourcePack(new ResourceUnit(ResourceType.Materials, 50f)));
            ResearchDef second = AddResearch("Second", 100, ResearchState.Unlocked);
            FactionResearch research = StartResearch();
            var started = new List<ResearchDef>();
            var completed = new List<ResearchDef>();
            research.OnResearchStarted += r => started.Add(r.ResearchDef);
            research.OnResearchCompleted += r => completed.Add(r.ResearchDef);
            research.AddResearchToQueue(Element(research, first));
            research.AddResearchToQueue(Element(research, second));

            // Cost 2 at 1 point per Update: the first Update brings First to 1, a paused Update
            // adds nothing, and the third Update completes it.
            research.Update();
            Assert.Equal(1f, Element(research, first).ResearchProgress);
            research.Paused = true;
            research.Update();
            Assert.Equal(1f, Element(research, first).ResearchProgress);
            research.Paused = false;
            research.Update();

            Assert.True(Element(research, first).IsCompleted);
            // Completion paid First's 50 Materials into the faction wallet and made Second the
            // current research, firing its start event.
            Assert.Equal(50f, _faction.Wallet[ResourceType.Materials].Value);
            Assert.Same(Element(research, second), research.Current);
            Assert.Equal(new[] { first, second }, started);
            Assert.Equal(new[] { first }, completed);
        }

        [Fact]
        public void ProgressPastTheCostCompletesClampedAndOnlyUnlockedResearchIsQueued()
        {
            ResearchDef unlocked = AddResearch("Unlocked", 100, ResearchState.Unlocked);
            ResearchDef revealed = AddResearch("Revealed", 100, ResearchState.Revealed);
            ResearchDef hidden = AddResearch("Hidden", 100, ResearchState.Hidden);
            FactionResearch research = StartResearch();
            ResearchElement element = Element(research, unlocked);
            element.ResearchProgress = 90f;

            // 90 + 40 passes the cost of 100: the 30 that did not stick comes back.
            Assert.Equal(30, research.AddProgressToResearch(element, 40));
            // Progress is clamped to the cost, so 130 becomes 100.
            Assert.True(element.IsCompleted);
            Assert.Equal(100f, element.ResearchProgress);

            // Queueing a completed research or a Hidden one throws, and neither becomes current.
            Assert.Throws<InvalidOperationException>(() => research.AddResearchToQueue(element));
            Assert.Throws<InvalidOperationException>(() => research.AddResearchToQueue(Element(research, hidden)));
            Assert.Null(research.Current);
            // Revealed research with no unlock requirements unlocks at once, and can be queued.
            Assert.True(Element(research, revealed).IsUnlocked);
            research.AddResearchToQueue(Element(research, revealed));
            Assert.Same(Element(research, revealed), research.Current);
        }

        [Fact]
        public void AGiftUnlocksHiddenResearchAndItsPointsCompleteItOnlyWhenAsked()
        {
            ResearchDef kept = AddResearch("Kept", 100, ResearchState.Hidden);
            ResearchDef finished = AddResearch("Finished", 100, ResearchState.Hidden);
            FactionResearch research = StartResearch();

            // A gift unlocks Hidden research and keeps all 150 points, above the cost of 100,
            // without completing it.
            research.GiveResearch(kept, 150);
            Assert.True(Element(research, kept).IsUnlocked);
            Assert.Equal(150f, Element(research, kept).ResearchProgress);

            // With the third argument set to true, the gift completes the research and clamps its
            // progress to 100.
            research.GiveResearch(finished, 150, true);
            Assert.True(Element(research, finished).IsCompleted);
            Assert.Equal(100f, Element(research, finished).ResearchProgress);
            // A completed research is not reset by another gift.
            research.GiveResearch(finished, 10);
            Assert.True(Element(research, finished).IsCompleted);
        }

        [Fact]
        public void OnlyWhatIsLeftOfATickThatCompletesTheCurrentResearchGoesOnToTheQueue()
        {
            ResearchDef gifted = AddResearch("Gifted", 100, ResearchState.Unlocked);
            ResearchDef next = AddResearch("Next", 100, ResearchState.Unlocked);
            ResearchDef last = AddResearch("Last", 100, ResearchState.Unlocked);
            FactionResearch research = StartResearch();
            research.AddResearchToQueue(Element(research, gifted));
            research.AddResearchToQueue(Element(research, next));
            research.AddResearchToQueue(Element(research, last));
            // The gift lands on the head of the queue, leaving it at 150 against a cost of 100
            // until the next tick.
            research.GiveResearch(gifted, 150);

            // The tick's 1 point takes the gift's 150 past the cost of 100: the 51 over it go to
            // the next research, and nothing further.
            research.Update();

            Assert.True(Element(research, gifted).IsCompleted);
            Assert.Equal(51f, Element(research, next).ResearchProgress);
            Assert.Equal(0f, Element(research, last).ResearchProgress);
        }
    }
}
