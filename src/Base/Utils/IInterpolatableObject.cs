/*
 * Lets a caller fetch a value from an object by string key.
 */
namespace Base.Utils
{
    public interface IInterpolatableObject
    {
        object GetValue(string key);
    }
}
