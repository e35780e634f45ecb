// Stand-in of the Unity engine's UnityAction delegates: the callbacks that UnityEvents and scene events call.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
