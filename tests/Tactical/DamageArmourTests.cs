/*
 * Unit tests of damage accumulation that need no running battle. Weapon builds a damage def with a
 * fixed 10 damage, piercing 1, shred 2 and body part multiplier 0.5, which feeds a
 * DamageAccumulation. A minimal Receiver supplies only armour and an application type. The tests
 * cover armour after shred and piercing, keyword processing and rounding, AI damage estimates, and
 * how target data for one receiver merges under each AdditionMode. Process turns a keyword def
 * into a live keyword through a DefRepository so that its ProcessKeywordData can run against the
 * accumulation.
 */
using Base.Defs;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    public class DamageArmourTests
    {
        [Fact]
        public void EffectiveArmourLosesShredAndPiercingAndIsScaledByTheTargetsMultiplier()
        {
            // A shred chance of 100 makes the roll certain, so ArmorShred equals the def's 2.
            DamageAccumulation accum = new DamageAccumulation(Weapon(shredChance: 100), null);
            Assert.Equal(10f, accum.Amount);
            Assert.Equal(2f, accum.ArmorShred);

            // Armour 10, shred 2 and piercing 1 leave 7; a body part hit at multiplier 0.5 counts it twice.
            Assert.Equal(7f, accum.GetUnscaledArmor(new Receiver(10, DamageApplicationType.Actor)));
            Assert.Equal(14f, accum.GetUnscaledArmor(new Receiver(10, DamageApplicationType.BodyPart)));
            // Shred and piercing above the armour never go below zero.
            Assert.Equal(0f, accum.GetUnscaledArmor(new Receiver(2, DamageApplicationType.Actor)));
            // A shred roll that fails leaves the armour to piercing alone.
            Assert.Equal(9f, new DamageAccumulation(Weapon(shredChance: 0), null).GetUnscaledArmor(new Receiver(10, DamageApplicationType.Actor)));
        }

        [Fact]
        public void APayloadThatShredsByItsKeywordShredsByTheKeywordsValue()
        {
            StandardDamageTypeEffectDef damageType = ScriptableObject.CreateInstance<StandardDamageTypeEffectDef>();
            damageType.FormulaEffect = Weapon(shredChance: 0);
            // ArmourShredProbabilityPerc 100 on the payload makes the roll sure, even though the
            // formula effect's own def has chance 0.
            DamagePayload payload = new DamagePayload { DamageType = damageType, ArmourShredProbabilityPerc = 100 };
            ShreddingDamageKeywordDataDef shredding = ScriptableObject.CreateInstance<ShreddingDamageKeywordDataDef>();
            // The keyword is tied to the same damage type the payload carries.
            shredding.DamageTypeDef = damageType;
            payload.DamageKeywords.Add(new DamageKeywordPair { DamageKeywordDef = shredding, Value = 3f });

            // The plain shred field is left at zero: the keyword's 3 is what a sure roll shreds.
            Assert.Equal(3f, new DamageAccumulation(payload, null, 10f).ArmorShred);
        }

        [Fact]
        public void KeywordsRoundTheirValueAndSetPiercingAndShred()
        {
            DamageAccumulation accum = new DamageAccumulation(Weapon(shredChance: 0), null);
            Receiver target = new Receiver(10, DamageApplicationType.Actor);

            // Piercing 2.7 rounds down to 2 and replaces the weapon's piercing; 0.4 rounds up to 1.
            DamageAccumulation.TargetData data = null;
            Assert.True(Process<PiercingDamageKeywordDataDef>(accum, target, 2.7f, ref data, roundValue: true));
            Assert.Equal(2f, accum.ArmorPiercing);
            // Armour 10 minus the new piercing 2 gives 8; shred chance 0 removes nothing more.
            Assert.Equal(8f, accum.GetUnscaledArmor(target));
            Process<PiercingDamageKeywordDataDef>(accum, target, 0.4f, ref data, roundValue: true);
            Assert.Equal(1f, accum.ArmorPiercing);
            Process<PiercingDamageKeywordDataDef>(accum, target, 2.7f, ref data, roundValue: false);
            // With rounding off, the raw 2.7 is kept.
            Assert.Equal(2.7f, accum.ArmorPiercing);

            // Shred makes target data for its receiver; shredding it again assigns, not adds.
            DamageAccumulation.TargetData shred = null;
            Assert.True(Process<ShreddingDamageKeywordDataDef>(accum, target, 3f, ref shred, roundValue: true));
            // The ref data started null, and the keyword filled it with target data for this
            // receiver.
            Assert.Same(target, shred.Target);
            Assert.Equal(3f, shred.DamageResult.ArmorDamage);
            Process<ShreddingDamageKeywordDataDef>(accum, target, 2f, ref shred, roundValue: true);
            Assert.Equal(2f, shred.DamageResult.ArmorDamage);
        }

        [Fact]
        public void AiEstimatesCountDamageAboveArmourAndShredUpToIt()
        {
            DamageResult res = default;
            // Arguments 8 and 5 give an estimate of 8 − 5 = 3.
            ScriptableObject.CreateInstance<DamageKeywordDef>().ApplyAiEvaluationEffect(8f, 5f, ref res);
            Assert.Equal(3f, res.HealthDamage);
            ScriptableObject.CreateInstance<DamageKeywordDef>().ApplyAiEvaluationEffect(4f, 5f, ref res);
            // With 4 against 5 there is nothing above the armour, and the 3 from the previous call
            // is left unchanged.
            Assert.Equal(3f, res.HealthDamage);

            ScriptableObject.CreateInstance<ShreddingDamageKeywordDataDef>().ApplyAiEvaluationEffect(5f, 3f, ref res);
            // 5 against 3 is capped at 3; 2 against 3 shreds only the 2.
            Assert.Equal(3f, res.ArmorDamage);
            ScriptableObject.CreateInstance<ShreddingDamageKeywordDataDef>().ApplyAiEvaluationEffect(2f, 3f, ref res);
            Assert.Equal(2f, res.ArmorDamage);
        }

        [Fact]
        public void TargetDataAddsToTheSameReceiverAccordingToTheMode()
        {
            DamageAccumulation accum = new DamageAccumulation(Weapon(shredChance: 0), null);
            Receiver target = new Receiver(10, DamageApplicationType.Actor);

            // AddValuesToExisting does nothing and returns false while the receiver has no data
            // yet.
            Assert.False(accum.AddGeneratedTarget(Hit(target, 4f), DamageAccumulation.AdditionMode.AddValuesToExisting));
            Assert.Null(accum.GetTargetData(target));
            // ElseNew creates the entry. A later add of 3 then sums to 4 + 3 = 7 in both
            // AmountApplied and HealthDamage.
            Assert.True(accum.AddGeneratedTarget(Hit(target, 4f), DamageAccumulation.AdditionMode.AddValuesToExistingElseNew));
            Assert.True(accum.AddGeneratedTarget(Hit(target, 3f), DamageAccumulation.AdditionMode.AddValuesToExisting));
            Assert.Equal(7f, accum.GetTargetData(target).AmountApplied);
            Assert.Equal(7f, accum.GetTargetDamageResult(target).Value.HealthDamage);

            accum.AddGeneratedTarget(Hit(target, 1f), DamageAccumulation.AdditionMode.SkipIfExist);
            // SkipIfExist leaves the 7 in place, and ReplaceIfExist then swaps in the 1.
            Assert.Equal(7f, accum.GetTargetDamageResult(target).Value.HealthDamage);
            accum.AddGeneratedTarget(Hit(target, 1f), DamageAccumulation.AdditionMode.ReplaceIfExist);
            Assert.Equal(1f, accum.GetTargetDamageResult(target).Value.HealthDamage);

            // Values of another receiver are never added.
            Assert.False(accum.GetTargetData(target).AddValues(Hit(new Receiver(10, DamageApplicationType.Actor), 5f)));
        }

        /// <summary>
        /// Equal minimum and maximum damage of 10 make Amount fixed; only the shred chance differs
        /// between tests.
        /// </summary>
        private static DamageEffectDef Weapon(int shredChance)
        {
            DamageEffectDef def = ScriptableObject.CreateInstance<DamageEffectDef>();
            def.MinimumDamage = def.MaximumDamage = 10f;
            def.BodyPartMultiplier = 0.5f;
            def.ArmourPiercing = 1f;
            def.ArmourShred = 2f;
            def.ArmourShredProbabilityPerc = shredChance;
            return def;
        }

        /// <summary>
        /// Creates the def with its rounding flag and instantiates the keyword through a
        /// DefRepository on a new object. It then runs ProcessKeywordData with zero positions and
        /// passes data by ref, so callers see what the keyword made.
        /// </summary>
        private static bool Process<TDef>(DamageAccumulation accum, IDamageReceiver target, float value, ref DamageAccumulation.TargetData data, bool roundValue)
            where TDef : DamageKeywordDef
        {
            TDef def = ScriptableObject.CreateInstance<TDef>();
            def.RoundValue = roundValue;
            DamageKeyword keyword = new GameObject("repo").AddComponent<DefRepository>().Instantiate<DamageKeyword>(def);
            return keyword.ProcessKeywordData(accum, target, Vector3.zero, Vector3.zero, default, value, ref data, null);
        }

        private static DamageAccumulation.TargetData Hit(IDamageReceiver target, float damage)
        {
            // AmountApplied and HealthDamage get the same value, so either one can be checked
            // after a merge.
            return new DamageAccumulation.TargetData(target, null) { AmountApplied = damage, DamageResult = new DamageResult { HealthDamage = damage } };
        }

        // A plain receiver with only armour and an application type.
        private class Receiver : IDamageReceiver
        {
            /// <summary>
            /// Only armour holds a value. Health, actor, parent, aim point and names return null,
            /// damage is ignored, and the multiplier is always 1.
            /// </summary>
            private readonly StatusStat _armour = new StatusStat();
            private readonly DamageApplicationType _type;

            public Receiver(float armour, DamageApplicationType type)
            {
                _armour.Value.BaseValue = armour;
                _type = type;
            }

            public StatusStat GetArmor() => _armour;
            public DamageApplicationType GetApplicationType() => _type;
            public TacticalActorBase GetActor() => null;
            public IDamageReceiver GetParent() => null;
            public StatusStat GetHealth() => null;
            public void ApplyDamage(DamageResult damageResult) { }
            public Transform GetAimPoint() => null;
            public string GetSlotName() => null;
            public string GetDisplayName() => null;
            public float GetDamageMultiplierFor(DamageTypeBaseEffectDef damageType, object source) => 1f;
        }
    }
}
