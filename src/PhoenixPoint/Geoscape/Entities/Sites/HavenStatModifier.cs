/*
 * Value-type record of one haven stat change: a signed amount, the object that caused it, and the
 * kind of that source.
 */
namespace PhoenixPoint.Geoscape.Entities.Sites
{
    public struct HavenStatModifier
    {
        public int Amount;
        /// <summary>
        /// Stored as object, so any kind of source fits here; SourceType records which kind it is.
        /// </summary>
        public object Source;
        public HavenStatModifierSourceType SourceType;


        public HavenStatModifier(int amount, object source, HavenStatModifierSourceType type)
        {
            Amount = amount;
            Source = source;
            SourceType = type;
        }
    }
}
