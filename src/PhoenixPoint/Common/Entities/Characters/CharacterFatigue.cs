/*
 * Tracks a character's stamina and hunger against the thresholds in a BaseStatSheetDef. Stamina is
 * a StatusStat limited to 0 and the sheet's Stamina value, and it starts full. Hunger is a count
 * that never drops below zero and raises OnHungerDaysChanged only when it really changes.
 * ApplyToTacticalInstance turns the current stamina state into at most one tired or exhausted
 * status on the tactical character data.
 */
using System;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Tactical.Entities.Effects;

namespace PhoenixPoint.Common.Entities.Characters
{
    [SerializeType]
    public class CharacterFatigue
    {
        [SerializeMember]
        private StatusStat _stamina;

        [SerializeMember]
        private BaseStatSheetDef _sheetDef;

        [SerializeMember]
        private int _hunger;

        public StatusStat Stamina => _stamina;
        
        /// <summary>
        /// Percent thresholds become fractions: a threshold of 50 gives a cutoff of 0.5, and a
        /// ratio of exactly 0.5 is already tired.
        /// </summary>
        public bool IsTired => _stamina.Ratio <= _sheetDef.TiredStatusStaminaBelow / 100f;
        public bool IsExhausted => _stamina.Ratio <= _sheetDef.ExhaustedStatusStaminaBelow / 100f;

        /// <summary>
        /// Exact float comparison of current stamina with its maximum.
        /// </summary>
        public bool IsFullyRested => (float)_stamina == (float)_stamina.Max;

        public float Ratio => _stamina.Ratio;

        public int Hunger => _hunger;


        public event Action<CharacterFatigue> OnHungerDaysChanged;

        /// <summary>
        /// Hunger feeds the Strength and Will modifiers one-to-one; Speed is never affected.
        /// </summary>
        public int StrengthMod => Hunger;
        public int WillMod => Hunger;
        public int SpeedMod => 0;
        public CharacterFatigue(BaseStatSheetDef sheetDef)
        {
            _sheetDef = sheetDef;
            _stamina = new StatusStat {Name = "Stamina"};
            _stamina.SetMin(0);
            _stamina.SetMax(sheetDef.Stamina);
            // A new character starts fully rested.
            _stamina.SetToMax();
        }

        private CharacterFatigue()
        {
        }

        public void AddHunger(int value)
        {
            int oldValue = _hunger;

            // Clamped at zero: hunger 2 plus -5 gives 0, and adding -1 while at 0 raises no event.
            _hunger = Math.Max(0, _hunger + value);

            if (_hunger != oldValue)
            {
                OnHungerDaysChanged?.Invoke(this);
            }
        }


        public override string ToString()
        {
            return $"Stamina: {Stamina}, Hunger: {Hunger}";
        }

        public void ApplyToTacticalInstance(TacCharacterData data)
        {
            StatusDef tacFatigueStatus = null;

            // Exhausted is checked first, so when both thresholds are met only the exhausted
            // status is used.
            if (IsExhausted)
            {
                tacFatigueStatus = _sheetDef.ExhaustedTacStatusDef;
            }
            else if (IsTired)
            {
                tacFatigueStatus = _sheetDef.TiredTacStatusDef;
            }

            // Nothing is added when neither state holds or when the sheet leaves the chosen status
            // unset.
            if (tacFatigueStatus != null)
            {
                // A new status is created from the def on every call, so calling twice adds two
                // statuses.
                Status status = GameUtl.GameComponent<DefRepository>().Instantiate<Status>(tacFatigueStatus);
                data.Statuses.Add(status);
            }
        }
    }
}
