namespace PhoenixPoint.Geoscape.Entities
{
    public class GeoVehicleInstanceData
    {
    }
}
