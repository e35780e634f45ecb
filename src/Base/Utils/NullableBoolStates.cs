namespace Base.Utils
{
    /// <summary>
    /// Extended Nullable&lt;bool&gt; with three states: not set, off and on.
    /// </summary>
    public enum NullableBoolStates
    {
        /// <summary>
        /// NotSet is the zero value, so a default-initialised field reads as not set.
        /// </summary>
        NotSet,
        False,
        True,
        None = NotSet,
        Unset = NotSet
    }
}
