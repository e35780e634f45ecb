namespace PhoenixPoint.Geoscape.Levels.Factions
{
    public class GeoRewardItem
    {
    }
}
