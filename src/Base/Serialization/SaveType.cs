/*
 * Categories of save game. ManualSave is 0 and so is the default.
 */
using Base.Core;

namespace Base.Serialization
{
    public enum SaveType
    {
        ManualSave,
        CurrentGeoscape,
        CurrentRestart,
        Autosave,
        Quicksave,
        Ironman
    }
}
