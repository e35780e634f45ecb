namespace PhoenixPoint.Geoscape.Core
{
    public class GeoFactionRewardApplyResult
    {
    }
}
