/*
 * Looks up strings for the selected language from a set of LanguageDef assets. Awake and the
 * CurrentLanguage setter rebuild a case-insensitive key-to-text table from the chosen def.
 * Localize returns the matching entry or the input unchanged.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Base.Localization
{
    public sealed class Localizer : MonoBehaviour
    {
        public LanguageDef[] Languages = new LanguageDef[0];

        [SerializeField]
        private LanguageDef _currentLanguage;

        private Dictionary<string, string> _strings;

        public Language CurrentLanguage
        {
            // With no def selected the language reads as English.
            get { return _currentLanguage?.Language ?? Language.English; }
            set
            {
                if (value != _currentLanguage.Language)
                {
                    SetLanguage(value);
                }
            }
        }

        private void Awake()
        {
            SetLanguage(CurrentLanguage);
        }

        private LanguageDef GetLanguageDef(Language lang)
        {
            return Languages.FirstOrDefault(l => l.Language == lang);
        }

        private void SetLanguage(Language lang)
        {
            _currentLanguage = GetLanguageDef(lang);
            // Keys that differ only in case are merged and the first pair wins: pairs Ok to A and
            // OK to B make both "ok" and "OK" return A.
            _strings = _currentLanguage.Pairs.GroupBy(p => p.Key, System.StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First().Value, System.StringComparer.OrdinalIgnoreCase);
        }

        public string Localize(string s)
        {
            if (_strings.TryGetValue(s, out string res))
            {
                return res;
            }

            // A missing key comes back unchanged, so untranslated text still shows.
            return s;
        }
    }
}
