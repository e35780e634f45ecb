/*
 * Fills one damage entry with an icon, a rounded amount, a tooltip and a buff arrow, and resets
 * every color state on each call. Keyword visuals replace the damage type's visuals, a shred
 * keyword switches the colors, and a buff overrides the shred warning.
 */
using Base.UI;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View
{
    public class UIDamageTypeVisuals : MonoBehaviour
    {
        [SerializeField] private DamageTypeBaseEffectDef _damageType;
        [SerializeField] private float _damageAmount;
        [SerializeField] private bool _isBuffed;

        public Image DamageTypeIcon;
        public Text DamageText;
        public RectTransform BuffArrow;
        public UIColorController DamageTypeIconColorsController;
        public UITooltipText TooltipText;

        public void SetVisuals(DamageKeywordDef damageKeywordDef, DamageTypeBaseEffectDef damageType, float damageAmount, bool displayAmount, bool isBuffed, DamageKeywordDef shredKeywordDef)
        {
            // The tooltip key is cleared first, so only a keyword sets a tooltip; without one the
            // damage type's visuals are used.
            ViewElementDef viewElementDefToUse = damageType.Visuals;
            TooltipText.TipKey = null;
            if (damageKeywordDef != null)
            {
                viewElementDefToUse = damageKeywordDef.Visuals;
                TooltipText.TipKey = viewElementDefToUse.Description;
            }

            _damageType = damageType;
            _damageAmount = damageAmount;
            _isBuffed = isBuffed;
            DamageTypeIcon.sprite = viewElementDefToUse.SmallIcon;

            // A null shred definition never matches, even when the keyword is null as well.
            bool isShredKeyword = shredKeywordDef != null && damageKeywordDef == shredKeywordDef;
            DamageTypeIconColorsController.UseSecondaryColor = isShredKeyword;
            DamageTypeIconColorsController.UpdateColor();

            // For example, an amount of 7.6 shows as 8.
            DamageText.text = Mathf.Round(_damageAmount).ToString();
            DamageText.gameObject.SetActive(displayAmount);

            UIColorController buffArrowColorController = BuffArrow.GetComponent<UIColorController>();
            UIColorController damageTextTColorController = DamageText.GetComponent<UIColorController>();
            // The arrow and color flags are reset to defaults before the buff check, so values
            // left over from an earlier call are dropped.
            BuffArrow.gameObject.SetActive(false);

            buffArrowColorController.UseSecondaryColor = false;
            damageTextTColorController.UseSecondaryColor = false;

            damageTextTColorController.WarningActive = isShredKeyword;

            // A buff hides the shred warning and switches the arrow and the text to their
            // secondary colors.
            if (_isBuffed)
            {
                BuffArrow.gameObject.SetActive(true);
                damageTextTColorController.WarningActive = false;
                buffArrowColorController.UseSecondaryColor = true;
                damageTextTColorController.UseSecondaryColor = true;
            }

            buffArrowColorController.UpdateColor();
            damageTextTColorController.UpdateColor();
        }
    }
}
