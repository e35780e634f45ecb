/*
 * Stores arbitrary info as a JSON string through Unity's JsonUtility: the constructor and SetInfo
 * serialize it, and ReadInfoAs deserializes it into a new T. Only fields that JsonUtility supports
 * survive the round trip.
 */
using UnityEngine;

namespace UnityTools.UI
{
    public class UITreeNodeBinding
    {
        public string BindingInfo = string.Empty;

        public UITreeNodeBinding() { }

        public UITreeNodeBinding(object infoObject)
        {
            BindingInfo = JsonUtility.ToJson(infoObject);
        }

        public T ReadInfoAs<T>()
        {
            return JsonUtility.FromJson<T>(BindingInfo);
        }

        public void SetInfo(object infoObject)
        {
            BindingInfo = JsonUtility.ToJson(infoObject);
        }
    }
}
