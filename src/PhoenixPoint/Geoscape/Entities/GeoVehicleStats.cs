namespace PhoenixPoint.Geoscape.Entities
{
    public class GeoVehicleStats
    {
    }
}
