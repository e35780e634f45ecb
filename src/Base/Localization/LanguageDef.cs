/*
 * Asset pairing one Language with the key/value pairs that Localizer loads for it.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Localization
{
    [CreateAssetMenu(fileName = "LanguageDef", menuName = "Defs/Localization/LanguageDef")]
    public class LanguageDef : BaseDef
    {
        public Language Language;
        public StringPair[] Pairs;
    }

}
