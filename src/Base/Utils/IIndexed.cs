namespace Base.Utils
{
    /// <summary>
    /// Interface for an object which has an index it can be sorted by.
    /// </summary>
    public interface IIndexed
    {
        /// <summary>
        /// Has a setter, so holders may renumber the object after it is created.
        /// </summary>
        int Index { get; set; }
    }
}
