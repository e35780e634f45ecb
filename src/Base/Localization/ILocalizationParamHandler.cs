using Base.Utils;

namespace Base.Localization
{
    /// <summary>
    /// An object whose values fill the parameters of a localized text, through DefaultLocalize.
    /// </summary>
    public interface ILocalizationParamHandler : IInterpolatableObject
    {
    }
}
