namespace PhoenixPoint.Geoscape.Levels.Factions
{
    public class FactionAggressionRequest
    {
    }
}
