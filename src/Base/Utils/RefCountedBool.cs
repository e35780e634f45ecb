namespace Base.Utils
{
    /// <summary>
    /// A flag that stays true while anyone holds a reference: true after an IncRef until the
    /// matching DecRef.
    /// </summary>
    public class RefCountedBool
    {
        public int RefCount { get; private set; }

        public void IncRef()
        {
            RefCount++;
        }

        public void DecRef()
        {
            if (RefCount > 0) {
                RefCount--;
            }
        }

        public static implicit operator bool(RefCountedBool value)
        {
            return value != null && value.RefCount > 0;
        }
    }
}
