/*
 * Small enums for localization data: translation and language flags, plural categories and
 * spreadsheet update modes.
 */
namespace I2.Loc
{
    public enum TranslationFlag : byte
    {
        Normal = 1,
        AutoTranslated = 1 << 1,
    }
    /// <summary>
    /// Each value is its own bit, so several states can combine.
    /// </summary>
    public enum eLanguageDataFlags
    {
        DISABLED = (1 << 0),
        KEEP_LOADED = (1 << 1),
        NOT_LOADED = (1 << 2),
    }
    public enum ePluralType
    {
        Zero,
        One,
        Two,
        Few,
        Many,
        Plural,
    }
    public enum eSpreadsheetUpdateMode
    {
        None, Replace, Merge, AddNewTerms
    }
}
