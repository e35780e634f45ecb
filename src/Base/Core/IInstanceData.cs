/*
 * Interface that reports the System.Type of the component that holds this data.
 */
using Base.Entities;

namespace Base.Core
{
    public interface IInstanceData
    {
        System.Type GetHolderComponentType();
    }
}
