namespace PhoenixPoint.Geoscape.Entities
{
    public class GeoSiteInstaceData
    {
    }
}
