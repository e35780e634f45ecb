namespace PhoenixPoint.Geoscape.Levels
{
    public class GeoFactionInstanceData
    {
    }
}
