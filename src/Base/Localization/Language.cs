/*
 * Supported languages. English is the only member and the default.
 */
namespace Base.Localization
{
    public enum Language
    {
        English
    }
}
