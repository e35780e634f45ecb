namespace PhoenixPoint.Geoscape.Core
{
    public class RewardDiplomacyChange
    {
    }
}
