using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Geoscape.Core
{
    /// <summary>
    /// A change of the party's diplomacy toward the target. Without a target, the change is toward
    /// the faction that receives the reward.
    /// </summary>
    public class RewardDiplomacyChange
    {
        public readonly IDiplomaticParty Party;

        public readonly IDiplomaticParty Target;

        public int Value;

        public RewardDiplomacyChange(IDiplomaticParty party, int value)
            : this(party, null, value)
        {
        }

        public RewardDiplomacyChange(IDiplomaticParty party, IDiplomaticParty target, int value)
        {
            Party = party;
            Target = target;
            Value = value;
        }
    }
}
