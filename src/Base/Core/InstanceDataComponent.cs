/*
 * Attaches an instance-data object to a game object through a holder component, and reads it back
 * as a requested type.
 */
using UnityEngine;

namespace Base.Core {
    public class InstanceDataComponent : MonoBehaviour {
        public IInstanceData InstanceData;

        public T GetInstanceData<T>() where T : class, IInstanceData {
            // The as cast gives null when the stored data is not of type T.
            return InstanceData as T;
        }

        public static T GetInstanceData<T>(GameObject go) where T : class, IInstanceData {
            var comp = go.GetComponent<InstanceDataComponent>();
            return comp == null ? null : comp.GetInstanceData<T>();
        }
        
        public static void SetInstanceData<T>(GameObject go, T instanceData) where T : class, IInstanceData {
            var comp = go.GetComponent<InstanceDataComponent>();
            if (comp == null) {
                // When there is no holder, null data adds nothing. Otherwise the data names the
                // holder type to add, and that type must derive from InstanceDataComponent or the
                // cast throws.
                if (instanceData == null) return;
                var holderComponentType = instanceData.GetHolderComponentType();
                comp = (InstanceDataComponent) go.AddComponent(holderComponentType);
            }
            comp.InstanceData = instanceData;
        }
    }
}
