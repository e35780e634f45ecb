namespace Base.Entities.Statuses
{
    /// <summary>
    /// An object whose public stat fields, and the stat holders among its fields, are registered
    /// into a StatsRepo by RegisterStats.
    /// </summary>
    public interface StatHolder
    {
    }
}
