/*
 * Serializable switches and bonuses for generating a character; the equipment and mutation flags
 * default to true and the three stat bonuses default to zero.
 */
using System;

namespace PhoenixPoint.Geoscape.Core
{
    [Serializable]
    public class CharacterGenerationParams
    {
        public bool HasArmor = true;
        public bool HasWeapons = true;
        public bool HasConsumableItems = true;
        public bool HasInventoryItems = true;
        public bool CanHaveMutation = true;
        public int EnduranceBonus = 0;
        public int WillBonus = 0;
        public int SpeedBonus = 0;
    }
}
