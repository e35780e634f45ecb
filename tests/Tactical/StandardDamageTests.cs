/*
 * Sets up a game object tagged as the game, with a PhoenixGame whose current level holds a
 * tactical voxel matrix whose fire damage type is this class's fire def. Each test feeds a weapon
 * def that always deals 10 into DamageAccumulation against plain receivers that have only armour
 * and health. The tests check how each hit splits into health damage, armour-mitigated damage and
 * the amount left for later targets. An outgoing multiplier ability and a damage keyword are
 * checked against the same split. Dispose destroys the tagged game object after each test.
 */
using System;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Levels;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    // The game controller is found by its tag, so tests that build one run one at a time.
    [Collection("GameController")]
    public class StandardDamageTests : IDisposable
    {
        /// <summary>
        /// The tagged root of the game; Dispose destroys it.
        /// </summary>
        private readonly GameObject _game;
        /// <summary>
        /// Set as the level's fire damage type, and used as the weapon's damage type in the case
        /// that checks fire is not used up.
        /// </summary>
        private readonly StandardDamageTypeEffectDef _fire = ScriptableObject.CreateInstance<StandardDamageTypeEffectDef>();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh game and level.
        /// </summary>
        public StandardDamageTests()
        {
            // A tactical level whose voxel matrix names the fire damage type.
            _game = new GameObject("Game") { tag = Game.Tag };
            PhoenixGame game = _game.AddComponent<PhoenixGame>();
            GameObject levelObject = new GameObject("Tactical");
            game.CurrentLevel = levelObject.AddComponent<Level>();
            levelObject.AddComponent<TacticalVoxelMatrix>().VoxelMatrixData = ScriptableObject.CreateInstance<TacticalVoxelMatrixDataDef>();
            levelObject.AddComponent<TacticalLevelController>();
            // The voxel matrix is fetched again after the level controller is added, and the fire
            // def is put on its data.
            levelObject.GetComponent<TacticalVoxelMatrix>().VoxelMatrixData.FireDamageTypeDef = _fire;
        }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(_game);
        }

        [Fact]
        public void ArmourStopsPartOfAHitAndOverkillPassesToTheNextTarget()
        {
            // A hit of 10 against armour 4 leaves 6 for health, and health 20 absorbs all of it,
            // so no damage remains.
            DamageAccumulation accum = new DamageAccumulation(Weapon(null), null);
            Receiver first = new Receiver(armour: 4, health: 20);
            accum.AddTarget(first, Vector3.zero, Vector3.zero, default);
            DamageAccumulation.TargetData hit = accum.GetTargetData(first);
            Assert.Equal(6f, hit.DamageResult.HealthDamage);
            Assert.Equal(4f, hit.DamageResult.ArmorMitigatedDamage);
            Assert.False(accum.HasRemainingDamage);

            // A target with 2 health takes 2 of the 6 past its armour; the other 4 go on.
            accum = new DamageAccumulation(Weapon(null), null);
            Receiver weak = new Receiver(armour: 4, health: 2);
            Receiver behind = new Receiver(armour: 1, health: 20);
            accum.AddTarget(weak, Vector3.zero, Vector3.zero, default);
            Assert.Equal(2f, accum.GetTargetDamageResult(weak).Value.HealthDamage);
            // The 4 left is 10, less 4 stopped by armour, less the 2 taken by health.
            Assert.Equal(4f, accum.Amount);
            accum.AddTarget(behind, Vector3.zero, Vector3.zero, default);
            // The remaining 4, less armour 1, gives 3 to health. That uses up the rest, so nothing
            // remains.
            Assert.Equal(3f, accum.GetTargetDamageResult(behind).Value.HealthDamage);
            Assert.False(accum.HasRemainingDamage);

            // Fire is not used up: every target in the area takes the full amount.
            accum = new DamageAccumulation(Weapon(_fire), null);
            accum.AddTarget(new Receiver(armour: 4, health: 2), Vector3.zero, Vector3.zero, default);
            // Amount stays at 10 even though this target had only 2 health.
            Assert.Equal(10f, accum.Amount);
        }

        [Fact]
        public void AnAttackersDamageBonusIsAddedOnceAfterTheArmour()
        {
            // A separate damage type is used so that the bonus's DamageTypeDef matches the
            // weapon's and the multiplier applies.
            StandardDamageTypeEffectDef damageType = ScriptableObject.CreateInstance<StandardDamageTypeEffectDef>();
            DamageMultiplierAbilityDef bonus = ScriptableObject.CreateInstance<DamageMultiplierAbilityDef>();
            bonus.DamageTypeDef = damageType;
            bonus.MultiplierType = DamageMultiplierType.Outgoing;
            bonus.Multiplier = 1.5f;
            TacticalActor attacker = new GameObject("attacker").AddComponent<TacticalActor>();
            // The ability is made from its def through a DefRepository on a new object, then added
            // to the attacker.
            attacker.AddAbility(new GameObject("repo").AddComponent<DefRepository>().Instantiate<DamageMultiplierAbility>(bonus), null);
            // SourceActor ties the accumulation to the attacker, which is how its outgoing
            // multiplier is reached.
            DamageAccumulation accum = new DamageAccumulation(Weapon(damageType), null) { SourceActor = attacker };
            Receiver target = new Receiver(armour: 4, health: 20);

            // 10 past armour 4 leaves 6, and the bonus of half the 10 adds 5.
            accum.AddTarget(target, Vector3.zero, Vector3.zero, default);
            Assert.Equal(11f, accum.GetTargetDamageResult(target).Value.HealthDamage);
        }

        [Fact]
        public void AKeywordHitPastTheArmourLeftCountsOnlyThatArmourAsMitigated()
        {
            DamageAccumulation accum = new DamageAccumulation(Weapon(null), null);
            Receiver target = new Receiver(armour: 9, health: 20);
            DamageKeyword keyword = new GameObject("repo").AddComponent<DefRepository>().Instantiate<DamageKeyword>(ScriptableObject.CreateInstance<DamageKeywordDef>());

            // Armour 9 stops a first hit of 4 whole, leaving 5 of it.
            accum.Amount = 4f;
            // Data starts null and is filled through ref by the first call. The second call reuses
            // it, so both hits add into one TargetData.
            DamageAccumulation.TargetData data = null;
            // The 4f argument is the hit's damage, matching the Amount set just above.
            Assert.True(keyword.ProcessKeywordData(accum, target, Vector3.zero, Vector3.zero, default, 4f, ref data, null));
            Assert.Equal(4f, data.DamageResult.ArmorMitigatedDamage);
            Assert.Equal(0f, data.DamageResult.HealthDamage);

            // A second hit of 7 meets those 5: 5 more are mitigated and 2 go to health.
            Assert.True(keyword.ProcessKeywordData(accum, target, Vector3.zero, Vector3.zero, default, 7f, ref data, null));
            // Mitigated damage grows to 4 + 5 = 9, the whole armour.
            Assert.Equal(9f, data.DamageResult.ArmorMitigatedDamage);
            Assert.Equal(2f, data.DamageResult.HealthDamage);
        }

        /// <summary>
        /// Minimum and maximum are both 10, so every hit is exactly 10. A null damage type gives a
        /// weapon with no type.
        /// </summary>
        private static DamageEffectDef Weapon(DamageTypeBaseEffectDef damageType)
        {
            DamageEffectDef def = ScriptableObject.CreateInstance<DamageEffectDef>();
            def.MinimumDamage = def.MaximumDamage = 10f;
            def.DamageTypeDef = damageType;
            return def;
        }

        // A plain receiver with only armour and health.
        private class Receiver : IDamageReceiver
        {
            /// <summary>
            /// The base values come from the constructor. No modifications are ever added to these
            /// stats.
            /// </summary>
            private readonly StatusStat _armour = new StatusStat();
            private readonly StatusStat _health = new StatusStat();

            public Receiver(float armour, float health)
            {
                _armour.Value.BaseValue = armour;
                _health.Value.BaseValue = health;
            }

            public StatusStat GetArmor() => _armour;
            public StatusStat GetHealth() => _health;
            public DamageApplicationType GetApplicationType() => DamageApplicationType.Actor;
            public TacticalActorBase GetActor() => null;
            public IDamageReceiver GetParent() => null;
            /// <summary>
            /// ApplyDamage does nothing, so the tests read every result from the accumulation and
            /// never from the receiver.
            /// </summary>
            public void ApplyDamage(DamageResult damageResult) { }
            public Transform GetAimPoint() => null;
            public string GetSlotName() => null;
            public string GetDisplayName() => null;
            /// <summary>
            /// The multiplier is always 1, so the receiver never scales damage and only the
            /// attacker's bonus changes the numbers.
            /// </summary>
            public float GetDamageMultiplierFor(DamageTypeBaseEffectDef damageType, object source) => 1f;
        }
    }
}
