/*
 * Holds the localized stat labels, manufacturing error texts, utility texts, a melee weapon tag
 * and fade-in timing as fields of one data asset, which the asset menu entry below lets designers
 * create. Nothing here computes a value; every field is filled in on the asset.
 */
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "TooltipSettingsDef", menuName = "Defs/UI/TooltipSettingsDef")]
    public class TooltipSettingsDef : BaseDef
    {
        [Header("STATS NAMES")]
        [Header("Rounds")]
        public LocalizedTextBind RoundBurstStatName;

        /// <summary>
        /// Single and melee burst get labels separate from RoundBurstStatName, so each burst kind
        /// can carry its own localized text.
        /// </summary>
        public LocalizedTextBind SingleBurstStatName;

        public LocalizedTextBind MeleeBurstStatName;

        public LocalizedTextBind RangeStatName;

        [Tooltip("Only for AOE-capable weapons")]
        public LocalizedTextBind BlastRadiusStatName;

        public LocalizedTextBind ActionCostStatName;

        public LocalizedTextBind AmmoCapacityStatName;

        public LocalizedTextBind HandsToUseStatName;

        public LocalizedTextBind WeightStatName;

        /// <summary>
        /// Armor, movement speed, perception, stealth and accuracy labels follow under their own
        /// inspector header.
        /// </summary>
        [Header("Rounds")]
        public LocalizedTextBind ArmorStatName;

        public LocalizedTextBind SpeedModStatName;

        public LocalizedTextBind PerceptionName;

        public LocalizedTextBind StealthName;

        public LocalizedTextBind AccuracyName;

        [Header("Manufacturing Errors")]
        public LocalizedTextBind NotEnoughSpaceText;

        public LocalizedTextBind NotEnoughSpaceVehicleText;

        public LocalizedTextBind NotEnoughResourceText;

        public LocalizedTextBind NotManufacturableText;

        public LocalizedTextBind NotUnlockedText;

        [Header("Utility")]
        public LocalizedTextBind PercentageString;
        public LocalizedTextBind XoutOfY;

        public Entities.GameTags.GameTagDef MeleeWeaponTag;
        /// <summary>
        /// Defaults are a 0.5 delay followed by a fade lasting 1; FadeInCurve has no initializer,
        /// so its shape comes only from the asset.
        /// </summary>
        [Header("Animations, only used for appearing (e.g. mutation, but not manufacturing)")]
        public float FadeInDelay = 0.5f;

        public float FadeInDuration = 1f;

        public AnimationCurve FadeInCurve;
    }
}
