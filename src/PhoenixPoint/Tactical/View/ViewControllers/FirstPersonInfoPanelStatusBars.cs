/*
 * Shows health and armour bars for the pointed body part, with a damage preview. SetStatusBars
 * stores the target and its prediction, colours the health bar after the owning actor's healthbar,
 * and hides the armour group when the part has no armour. LateUpdate then refreshes both bars
 * every frame from the stored target while a prediction is set.
 */
using Base.Entities.Statuses;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class FirstPersonInfoPanelStatusBars : MonoBehaviour
    {
        public FactionColor[] FactionColors;
        public ValueBarElement HealthPrediction;
        public Text HealthAmountText;
        public GameObject ArmorContainer;
        public MaskValueBarElement ArmorPrediction;
        public Text ArmorAmountText;

        private IDamageReceiver _pointedBodyPart;
        private DamagePrediction _damagePrediction;
        private SharedData _sharedData;

        private void Awake()
        {
            _sharedData = Base.Core.GameUtl.GameComponent<SharedData>();
        }

        private void LateUpdate()
        {
            // Nothing is drawn until SetStatusBars supplies a prediction. Passing a null
            // prediction there stops the refresh again.
            if (_damagePrediction == null)
            {
                return;
            }
            // Max and current values come from EndValue, and the health bar's limit is set equal
            // to its max.
            HealthPrediction.MaxValue = HealthPrediction.LimitValue = _pointedBodyPart.GetHealth().Max.EndValue;
            HealthPrediction.CurrentValue = _pointedBodyPart.GetHealth().Value.EndValue;
            HealthPrediction.PredictedValue = _damagePrediction.AverageHealthDamage;
            // The labels show current values rounded up, so 12.2 health reads 13.
            HealthAmountText.text = Mathf.CeilToInt(HealthPrediction.CurrentValue).ToString();
            HealthPrediction.UpdateValue(showChange: true);
            StatusStat armor = _pointedBodyPart.GetArmor();
            ArmorPrediction.MaxValue = armor.Max.EndValue;
            ArmorPrediction.CurrentValue = armor.Value.EndValue;
            // Armour takes the prediction through PredictedChange, while health above uses
            // PredictedValue.
            ArmorPrediction.PredictedChange = _damagePrediction.AverageArmorDamage;
            ArmorAmountText.text = Mathf.CeilToInt(ArmorPrediction.CurrentValue).ToString();
            ArmorPrediction.UpdateValue();
        }

        public void SetStatusBars(IDamageReceiver damageReceiver, DamagePrediction damagePrediction)
        {
            _pointedBodyPart = damageReceiver;
            _damagePrediction = damagePrediction;
            var actor = damageReceiver.GetActor();

            // Magenta is kept when the part has no actor or the actor's view has no healthbar.
            Color factionColor = Color.magenta;
            if (actor != null)
            {
                var healthbar = actor.TacticalActorViewBase.Healthbar;
                if (healthbar != null)
                {
                    factionColor = healthbar.MainColor;
                }
            }

            HealthPrediction.SetMainColor(factionColor);
            // Armour visibility is decided only here, so it does not follow armour changes while
            // the same part stays pointed. LateUpdate still updates the armour bar values.
            float armor = (float)_pointedBodyPart.GetArmor().Value;
            ArmorContainer.SetActive(value: (armor > 0f));
        }
    }
}
