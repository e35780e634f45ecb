// Stand-in of the Unity engine's ISerializationCallbackReceiver: Instantiate calls OnBeforeSerialize on
// the original and OnAfterDeserialize on the copy.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
