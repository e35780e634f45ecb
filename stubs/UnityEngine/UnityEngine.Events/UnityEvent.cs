// Stand-in of the Unity engine's UnityEvent: listeners are added, removed and invoked for real.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            InvokePersistentCalls();
            foreach (Delegate listener in Listeners)
            {
                ((UnityAction)listener)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls(arg0);
            foreach (Delegate listener in Listeners)
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistentCalls(arg0, arg1);
            foreach (Delegate listener in Listeners)
            {
                ((UnityAction<T0, T1>)listener)(arg0, arg1);
            }
        }
    }
}
