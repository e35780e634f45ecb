/*
 * Checks how PartyDiplomacy keeps one relation per other party. Each test builds a fresh Party and
 * a settings asset in code whose three states cover -100 to 100 with no gaps. The first test
 * follows one relation from Neutral to both clamped ends and records every OnDiplomacyChanged
 * call. The second shows what happens when no relation was ever started.
 */
using System;
using System.Collections.Generic;
using Base.Utils;
using PhoenixPoint.Common.Core;
using UnityEngine;
using Xunit;

namespace Tests.Common
{
    public class PartyDiplomacyTests
    {
        /// <summary>
        /// A Party is its own key, so the same object works as the owner of a PartyDiplomacy and as
        /// the party a relation is keyed by.
        /// </summary>
        private class Party : IDiplomaticParty, IDiplomaticPartyKey
        {
            public IDiplomaticPartyKey Key => this;
            public PartyDiplomacy Diplomacy { get; set; }
        }

        private static PartyDiplomacySettingsDef CreateSettings()
        {
            // Unity ScriptableObjects must be made through CreateInstance, not with new.
            var def = ScriptableObject.CreateInstance<PartyDiplomacySettingsDef>();
            def.MaxDiplomacy = 100;
            // The ranges are contiguous, so every integer from -100 to 100 falls in exactly one
            // state. Hostile is -100..-50, Neutral is -49..49 and Allied is 50..100.
            def.DiplomacyStates = new List<PartyDiplomacyStateEntry>
            {
                new PartyDiplomacyStateEntry { State = PartyDiplomacyState.Hostile, Range = new RangeDataInt(-100, -50) },
                new PartyDiplomacyStateEntry { State = PartyDiplomacyState.Neutral, Range = new RangeDataInt(-49, 49) },
                new PartyDiplomacyStateEntry { State = PartyDiplomacyState.Allied, Range = new RangeDataInt(50, 100) },
            };
            return def;
        }

        [Fact]
        public void RelationsStayWithinMaxDiplomacyAndReadAsTheStateOfTheirRange()
        {
            var phoenix = new Party();
            var haven = new Party();
            phoenix.Diplomacy = new PartyDiplomacy(phoenix, CreateSettings());
            var changes = new List<IDiplomaticPartyKey>();
            // Each event records the party the relation is with, so the last assert can count the
            // changes and check their target.
            phoenix.Diplomacy.OnDiplomacyChanged += (party, relation) => changes.Add(relation.WithParty);

            phoenix.Diplomacy.StartRelations(haven, 30);
            Assert.Equal(PartyDiplomacyState.Neutral, phoenix.Diplomacy.GetDiplomacyState(haven));

            // 30 + 90 = 120 is clamped to MaxDiplomacy 100, which lies in Allied's 50..100.
            phoenix.Diplomacy.ModifyDiplomacy(haven, 90);
            Assert.Equal(100, phoenix.Diplomacy.GetDiplomacy(haven));
            Assert.Equal(PartyDiplomacyState.Allied, phoenix.Diplomacy.GetDiplomacyState(haven));

            // SetDiplomacy clamps as well: -500 becomes -100, the lower end of Hostile.
            phoenix.Diplomacy.SetDiplomacy(haven, -500);
            Assert.Equal(-100, phoenix.Diplomacy.GetDiplomacy(haven));
            Assert.Equal(PartyDiplomacyState.Hostile, phoenix.Diplomacy.GetDiplomacyState(haven));
            // StartRelations, ModifyDiplomacy and SetDiplomacy each raised the event exactly once.
            Assert.Equal(new IDiplomaticPartyKey[] { haven, haven, haven }, changes);
        }

        [Fact]
        public void APartyWithoutRelationsHasNoStateAndCannotBeChanged()
        {
            var phoenix = new Party();
            var stranger = new Party();
            phoenix.Diplomacy = new PartyDiplomacy(phoenix, CreateSettings());

            Assert.Equal(PartyDiplomacyState.None, phoenix.Diplomacy.GetDiplomacyState(stranger));
            // xUnit's Assert.Throws<Exception> passes only for exactly System.Exception, not for a
            // derived type.
            Assert.Throws<Exception>(() => phoenix.Diplomacy.ModifyDiplomacy(stranger, 10));
        }
    }
}
