/*
 * Rewrites the current main translation by passing it and the handler through
 * InterpolatableParser.Parse; null or empty text is left alone.
 */
using Base.Utils;
using I2.Loc;
using UnityEngine;

namespace Base.Localization
{
    public static class ILocalizationParamHandlerExtensions
    {
        public static void DefaultLocalize(this ILocalizationParamHandler obj)
        {
            if (string.IsNullOrEmpty(Localize.MainTranslation)) return;

            Localize.MainTranslation =
                InterpolatableParser.Parse(obj, Localize.MainTranslation);
        }
    }
}
