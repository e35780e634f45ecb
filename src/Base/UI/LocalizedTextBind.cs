using Base.Serialization.General;
using I2.Loc;
using System;


namespace Base.UI
{
    /// <summary>
    /// Only members declared here are serialized, embedded in the owning object.
    /// </summary>
    [Serializable]
    [SerializeType(Embedded = true, SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class LocalizedTextBind
    {
        public string LocalizationKey;
        bool _doNotLocalize = false;

        public LocalizedTextBind()
        {
        }

        public LocalizedTextBind(string localizationKey)
        {
            LocalizationKey = localizationKey;
        }

        public LocalizedTextBind(string localizationKey, bool doNotLocalize)
        {
            LocalizationKey = localizationKey;
            _doNotLocalize = doNotLocalize;
        }

        /// <summary>
        /// This method localize the message to English
        /// </summary>
        /// <returns>returns the localized into english string</returns>
        public string LocalizeEnglish() { return Localize("English"); }
        /// <summary>
        /// This method localize the message according to <paramref name="language"/> param, or to the language of the application if <paramref name="language"/> is null.
        /// </summary>
        /// <param name="language">lanugauge we want to get the translation of the string in</param>
        /// <returns>returns the localized string in the desired lanugauge</returns>
        public string Localize(string language = null)
        {
            // With _doNotLocalize set, or a null or empty key, the key itself is returned as
            // literal text.
            if (!_doNotLocalize && !string.IsNullOrEmpty(LocalizationKey))
            {
                return LocalizationManager.GetTranslation(LocalizationKey, true, 0, true, false, null, language);
            }
            else
            {
                return LocalizationKey;
            }
        }
    }
}
