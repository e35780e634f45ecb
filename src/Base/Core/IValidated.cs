namespace Base.Core
{
    /// <summary>
    /// An object that checks its own setup and logs what is wrong; by default it finds nothing.
    /// </summary>
    public interface IValidated
    {
        void ValidateObject()
        {
        }
    }
}
