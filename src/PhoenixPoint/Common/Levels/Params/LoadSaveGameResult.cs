/*
 * Result naming a save game and a save slot; SaveSlot is -1 unless it is set.
 */
using Base.Levels;

namespace PhoenixPoint.Common.Levels.Params
{
    public class LoadSaveGameResult : ILevelParams
    {
        public string SaveGameName;
        public int SaveSlot = -1;
    }
}
