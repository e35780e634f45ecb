/*
 * Accumulates contribution points for one tactical actor and logs each scored event in its unit
 * history. Each AddFor method turns an event into points, usually a raw amount scaled by a
 * modifier from the shared settings. It records a history item stamped with the owner's turn
 * number, then hands the points to AddContribution. AddContribution ignores non-positive amounts;
 * otherwise it raises OnContributionChanged and may show a floating notification. Whether
 * notifications show is a static flag shared by all instances and toggled by a console command.
 */
using System;
using System.Linq;
using Base.Core;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Characters
{
    public class TacticalContribution
    {
        /// <summary>
        /// Static event raised on every ShowContribution assignment, even when the value does not
        /// change.
        /// </summary>
        public static System.Action OnShowContributionChanged;
        private static bool _showContribution;

        /// <summary>
        /// Only the running total is marked for serialization; the settings are fetched again
        /// lazily.
        /// </summary>
        [SerializeMember]
        private int _contribution;

        public UnitHistory History;

        private TacticalContributionSettings _settings;

        private TacticalActorBase _actor;

        public event System.Action<TacticalContribution> OnContributionChanged;

        public static bool ShowContribution
        {
            get => _showContribution;
            set
            {
                _showContribution = value;
                OnShowContributionChanged();
            }
        }
        public int Contribution => _contribution;

        public TacticalContribution(TacticalActorBase actor,
            int contribution = 0,
            UnitHistory history = null)
        {
            _actor = actor;
            _contribution = contribution;
            // A fresh history is created when none is passed, so History is non-null after
            // construction.
            History = history ?? new UnitHistory();

        }

        /// <summary>
        /// Looked up from SharedData on first use and cached for the life of the instance.
        /// </summary>
        protected TacticalContributionSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = GameUtl.GameComponent<SharedData>().ContributionSettings;
                }

                return _settings;
            }
        }

        private void AddContribution(int cp)
        {
            // Zero or negative points change nothing: no event, no notification and no log.
            if (cp <= 0)
            {
                return;
            }
            _contribution += cp;
            OnContributionChanged?.Invoke(this);
            // The Unity object check skips a destroyed actor, and only TacticalActor owners have a
            // view to show the popup on.
            if (ShowContribution && _actor is TacticalActor tacticalActor && tacticalActor)
            {
                tacticalActor.TacticalActorView.ShowNotification("Contribution", cp);
            }

            Debug.Log($"+{cp} cp for {_actor.name}. {_contribution} total cp.");
        }

        public void AddForKillingActor(TacticalActorBase target)
        {
            // A kill is worth the target's deployment cost, rounded to the nearest int.
            var cp = Mathf.RoundToInt(target.DeploymentCost);

            AddUnitHistoryItem(target, UnitHistoryItemType.KilledActor);
            AddContribution(cp);
        }

        public void AddForDealingDamage(ref DamageResult damageResult, TacticalActorBase target)
        {
            var isIndirect = false;
            var isOverTime = false;
            if (damageResult.DamageTypeDef != null)
            {
                // A type found in both lists counts as indirect, because that branch is tested
                // first; with no damage type, the direct modifier applies.
                isIndirect = Settings.IndirectDamageTypes.Contains(damageResult.DamageTypeDef);
                isOverTime = Settings.DamageOverTimeTypes.Contains(damageResult.DamageTypeDef);
            }

            var points = damageResult.HealthDamage;
            if (isIndirect)
            {
                points *= Settings.IndirectDamageMod;
            }
            else if (isOverTime)
            {
                points *= Settings.DamageOverTimeMod;
            }
            else
            {
                points *= Settings.DirectDamageMod;
            }

            // For example, 7 health damage at the default direct modifier of 10 yields 70, and as
            // indirect damage at 5 it yields 35.
            var cp = Mathf.RoundToInt(points);

            // check if we can find the relevant info in the damageResult
            var projectile = damageResult.Source.GetSourceOfType<Projectile>();
            // Weapon and ability come from the projectile when one carried the damage, and
            // otherwise from the damage source chain.
            var sourceWeapon = projectile?.Weapon ?? damageResult.Source.GetSourceOfType<Weapon>();
            var ability = projectile?.Ability ?? damageResult.Source.GetSourceOfType<TacticalAbility>();

            // A bash with no weapon in its source is credited to the attacker's selected weapon.
            if (sourceWeapon == null && ability is BashAbility)
            {
                var sourceActor = ability.Source.GetSourceOfType<TacticalActor>();
                sourceWeapon = sourceActor?.Equipments.SelectedWeapon;
            }

            // The history records the raw health damage, not the scaled points.
            AddUnitHistoryItem(target, UnitHistoryItemType.DamageDealt, damageResult.HealthDamage, ability?.TacticalAbilityDef, sourceWeapon?.WeaponDef);
            AddContribution(cp);
        }

        public void AddForHealing(float healing, TacticalActorBase target)
        {
            var cp = Mathf.RoundToInt(healing * Settings.HealingMod);

            AddUnitHistoryItem(target, UnitHistoryItemType.HealingDone, healing);
            AddContribution(cp);
        }

        public void AddForTakingDamage(float healthDamage, TacticalActorBase source)
        {
            var cp = Mathf.RoundToInt(healthDamage * Settings.HealthLostMod);
            AddUnitHistoryItem(source, UnitHistoryItemType.DamageReceived, healthDamage);
            // A Died entry, attributed to the damaging source, is added if the owner is already
            // dead when this runs.
            if (_actor.IsDead)
            {
                AddUnitHistoryItem(source, UnitHistoryItemType.Died);
            }

            AddContribution(cp);
        }

        public void AddForOpeningCrate(TacticalActorBase crate)
        {
            var cp = Settings.OpeningCrate;
            AddUnitHistoryItem(crate, UnitHistoryItemType.TriggeredObject);
            AddContribution(cp);
        }

        public void AddForActivatingWillpointObjective(TacticalActorBase objective)
        {
            var cp = Settings.WillpointObjective;
            AddUnitHistoryItem(objective, UnitHistoryItemType.CompletedObjective);
            AddContribution(cp);
        }

        /// <summary>
        /// Mind control earns its flat points but records no history item.
        /// </summary>
        public void AddForMindControl()
        {
            var cp = Settings.MindControl;
            AddContribution(cp);
        }

        public void AddForAbilityUse(TacticalAbility ability)
        {
            var cp = ability.ContributionPointsOnUse;
            // Moves add no history entries but still earn their points.
            if (!(ability is MoveAbility))
            {
                var usedWeapon = ability.GetSourceOfType<Weapon>();
                // Shots and bashes whose source holds no weapon fall back to the actor's selected
                // weapon.
                if (usedWeapon == null && (ability is ShootAbility || ability is BashAbility))
                {
                    var source = ability.Source.GetSourceOfType<TacticalActor>();
                    if (source)
                    {
                        usedWeapon = source.Equipments.SelectedWeapon;
                    }
                }

                AddUnitHistoryItem(_actor, UnitHistoryItemType.AbilityUsage, 1, ability.TacticalAbilityDef, usedWeapon?.WeaponDef);
                // The action point cost is stored times 4, so 0.5 becomes 2; on the next line, a
                // negative will point cost is stored as 0.
                AddUnitHistoryItem(_actor, UnitHistoryItemType.AbilityAPSpent, ability.FractActionPointCost * 4f, ability.TacticalAbilityDef, usedWeapon?.WeaponDef);
                AddUnitHistoryItem(_actor, UnitHistoryItemType.AbilityWPSpent, Mathf.Max(ability.WillPointCost, 0), ability.TacticalAbilityDef, usedWeapon?.WeaponDef);
            }

            if (cp > 0)
            {
                AddContribution(cp);
            }
        }

        /// <summary>
        /// The turn number always comes from the owning actor, whichever actor the item is about.
        /// </summary>
        private void AddUnitHistoryItem(TacticalActorBase source, UnitHistoryItemType itemType, float healthPoints = 0, 
            TacticalAbilityDef abilityDef = null, 
            WeaponDef weaponDef = null)
        {
            var historyItem = new TacticalMissionUnitHistoryItem(source, itemType,
                healthPoints, _actor.TurnNumber, abilityDef, weaponDef);

            History.AddItem(historyItem);
        }

        // 
        // Command Lines
        //
        [ConsoleCommand(Command = "toggle_cp", Description = "Toggle showing contribution points in tactical")]
        public static void ToggleShowContribution(IConsole console)
        {
            ShowContribution = !ShowContribution;
        }
    }
}
