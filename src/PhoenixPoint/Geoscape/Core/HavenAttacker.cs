namespace PhoenixPoint.Geoscape.Core
{
    public class HavenAttacker
    {
    }
}
