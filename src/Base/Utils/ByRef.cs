namespace Base.Utils
{
    /// <summary>
    /// A value passed by reference into a coroutine, which cannot take out or ref parameters.
    /// </summary>
    public class ByRef<T>
    {
        public T Value;

        public ByRef()
        {
        }

        public ByRef(T value)
        {
            Value = value;
        }
    }
}
