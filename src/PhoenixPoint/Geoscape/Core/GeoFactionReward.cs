namespace PhoenixPoint.Geoscape.Core
{
    public class GeoFactionReward
    {
    }
}
