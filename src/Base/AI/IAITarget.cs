/*
 * Interface with one method that takes another IAITarget to merge with.
 */
namespace Base.AI
{
    public interface IAITarget
    {
        void MergeWith(IAITarget other);
    }
}
