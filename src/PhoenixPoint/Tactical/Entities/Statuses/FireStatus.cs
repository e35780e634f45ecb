/*
 * Tracks burning on an actor as a damage amount read from the fire voxels it touches. It deals
 * that damage at each turn start and then re-reads the fire around the actor. Only one FireStatus
 * is kept per actor: a newer one passes its damage to the existing one when it is at least as
 * high, then removes itself. The status removes itself once its damage drops below 1e-05. Value
 * reports either the total damage or that total divided by the level's fire damage multiplier, the
 * level helpers convert back, and the particle prefab is picked by the actor's navigation radius.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Levels.Mist;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
    [SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
    public class FireStatus : TacStatus, IDamageOverTimeStatus
    {
        /// <summary>
        /// Buffer reused for each IsTouchingVoxel query and cleared before each one.
        /// </summary>
        private readonly List<TacticalVoxel> _touchedFireVoxels = new List<TacticalVoxel>();

        [SerializeMember]
        private float _fireDamageValue;

        /// <summary>
        /// Set when the status is re-applied during the actor's own faction's turn, so the next
        /// StartTurn skips its damage tick.
        /// </summary>
        private bool _doNotApplyEffectThisTurn;

        public FireStatusDef FireStatusDef => (FireStatusDef)BaseDef;

        public override float Value
        {
            get
            {
                if (!FireStatusDef.DisplayFullDamage)
                {
                    // Example: 30 damage with a multiplier of 10 reports a level of 3.
                    return _fireDamageValue / DamagePerTurn;
                }
                return _fireDamageValue;
            }
        }

        public float FullDamageValue => _fireDamageValue;

        public float DamagePerTurn => TacticalLevel.VoxelMatrix.VoxelMatrixData.FireDamageMultiplier;

        public override void OnApply(StatusComponent statusComponent)
        {
            bool isAlreadyApplied = Applied;
            base.OnApply(statusComponent);
            // Recomputed on every apply, re-applies included, before the early return below.
            if (TacticalLevel.CurrentFaction != TacticalActor.TacticalFaction)
            {
                _doNotApplyEffectThisTurn = false;
            }
            else
            {
                _doNotApplyEffectThisTurn = isAlreadyApplied;
            }
            if (isAlreadyApplied)
            {
                return;
            }
            // Immune actors drop the status before any damage is computed.
            if (TacticalActorBase.GetAbilityWithDef<TacticalAbility>(FireStatusDef.FireImmunityAbilityDef) != null || ActorIsImmune(TacticalActorBase))
            {
                RequestUnapply(statusComponent);
                return;
            }
            _fireDamageValue = GetFireDamage();
            // When another FireStatus exists, it keeps the larger or equal damage and this one
            // unapplies either way.
            FireStatus otherFireStatus = statusComponent.GetStatus<FireStatus>();
            if (otherFireStatus != null)
            {
                if (Utl.GreaterThanOrEqualTo(_fireDamageValue, otherFireStatus._fireDamageValue))
                {
                    otherFireStatus.SetValue(_fireDamageValue);
                }
                RequestUnapply(statusComponent);
            }
            else
            {
                ShowStatusNotification();
            }
        }

        public override void SetValue(float value)
        {
            float oldValue = _fireDamageValue;
            _fireDamageValue = value;
            // Values under 1e-05, negatives included, remove the status; OnValueChanged runs only
            // when the value actually changed.
            if (_fireDamageValue < 1e-05f)
            {
                RequestUnapply(StatusComponent);
            }
            else if (!Utl.Equals(oldValue, _fireDamageValue))
            {
                OnValueChanged();
            }
        }

        /// <summary>
        /// Averages CurrentDamage over all touched fire voxels, so voxels at 4 and 8 give 6. With
        /// none touched it returns 0 and never divides by zero.
        /// </summary>
        private float GetFireDamage()
        {
            _touchedFireVoxels.Clear();
            if (TacticalActor.TacticalPerception.IsTouchingVoxel(TacticalVoxelType.Fire, TacticalActor.Pos, _touchedFireVoxels))
            {
                float sumDamage = 0f;
                int count = 0;
                for (int i = 0; i < _touchedFireVoxels.Count; i++)
                {
                    TacticalVoxel tacticalVoxel = _touchedFireVoxels[i];
                    FireVoxelManager manager = (FireVoxelManager)tacticalVoxel.VoxelManager;
                    sumDamage += manager.CurrentDamage;
                    count++;
                }
                return sumDamage / count;
            }
            return 0f;
        }

        public override void StartTurn()
        {
            base.StartTurn();
            if (_doNotApplyEffectThisTurn)
            {
                _doNotApplyEffectThisTurn = false;
                return;
            }
            // Damage is dealt from the stored value before the fire is re-read, so an actor that
            // has left the fire still burns once more.
            FireVoxelManager.ApplyFireDamageToActor(TacticalActor, (object)Source ?? ((object)this), _fireDamageValue);
            _fireDamageValue = GetFireDamage();
            if (_fireDamageValue < 1e-05f)
            {
                RequestUnapply(StatusComponent);
            }
        }

        /// <summary>
        /// These work on Value, which is a level rather than total damage when DisplayFullDamage is
        /// off, so the result is scaled back to total damage for SetValue.
        /// </summary>
        public void AddDamageOverTimeLevel(float amount)
        {
            // Example with DisplayFullDamage off and a multiplier of 10: a stored 30 is level 3,
            // adding 1 gives level 4, which is stored as 40.
            float level = Value + amount;
            SetValue(FireStatusDef.DisplayFullDamage ? level : level * DamagePerTurn);
        }

        public void LowerDamageOverTimeLevel(float amount)
        {
            AddDamageOverTimeLevel(-amount);
        }

        protected override GameObject GetParticlePrefab()
        {
            // Actors without a navigation component fall back to the base prefab.
            if (TacticalActorBase.NavigationComponent == null)
            {
                return base.GetParticlePrefab();
            }
            // Radius bands: up to 1 uses the humanoid prefab, up to 1.5 the medium one, up to 2.5
            // the big one, and anything larger the base prefab.
            float actorRadiusNavSetting = TacticalActorBase.NavigationComponent.AgentNavSettings.AgentRadius;
            if (Utl.LesserThanOrEqualTo(actorRadiusNavSetting, 1f))
            {
                return FireStatusDef.HumanoidFireEffectPrefab;
            }
            if (Utl.LesserThanOrEqualTo(actorRadiusNavSetting, 1.5f))
            {
                return FireStatusDef.MedMonsterFireEffectPrefab;
            }
            if (Utl.LesserThanOrEqualTo(actorRadiusNavSetting, 2.5f))
            {
                return FireStatusDef.BigMonsterFireEffectPrefab;
            }
            return base.GetParticlePrefab();
        }
    }

    [SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
    [CreateAssetMenu(fileName = "FireStatusDef", menuName = "Defs/Statuses/FireStatusDef")]
    public class FireStatusDef : TacStatusDef
    {
        [Header("FireStatusDef")]
        public TacticalAbilityDef FireImmunityAbilityDef;

        public DamageEffectDef FireDamageEffectDef;

        [Header("Fire Visuals - Must contain Particle Spawn Settings component to be instantiated properly")]
        public GameObject HumanoidFireEffectPrefab;

        public GameObject MedMonsterFireEffectPrefab;

        public GameObject BigMonsterFireEffectPrefab;

        [Tooltip("Enabled: Display total amount of damage.\nDisabled: Display only the level of the fire affecting the actor.")]
        public bool DisplayFullDamage = true;

        /// <summary>
        /// Logs errors only for assigned prefabs that lack ParticleSpawnSettings; empty slots pass.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
            if (HumanoidFireEffectPrefab != null && HumanoidFireEffectPrefab.GetComponent<ParticleSpawnSettings>() == null)
            {
                Diag.LogError(name + " status: HumanoidFireEffectPrefab - Must contain Particle Spawn Settings component to be instantiated properly!", this);
            }
            if (MedMonsterFireEffectPrefab != null && MedMonsterFireEffectPrefab.GetComponent<ParticleSpawnSettings>() == null)
            {
                Diag.LogError(name + " status: MedMonsterFireEffectPrefab - Must contain Particle Spawn Settings component to be instantiated properly!", this);
            }
            if (BigMonsterFireEffectPrefab != null && BigMonsterFireEffectPrefab.GetComponent<ParticleSpawnSettings>() == null)
            {
                Diag.LogError(name + " status: BigMonsterFireEffectPrefab - Must contain Particle Spawn Settings component to be instantiated properly!", this);
            }
        }
    }
}
