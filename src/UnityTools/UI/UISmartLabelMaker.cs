/*
 * Runs in edit and play mode. Each time it is enabled, it copies the name of the previous sibling
 * GameObject into Label. It returns early when this is the first sibling.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityTools.UI
{
    [ExecuteAlways]
    public class UISmartLabelMaker : MonoBehaviour
    {
        public Text Label;

        private void OnEnable()
        {
            var index = transform.GetSiblingIndex();
            if (index < 1)
                return;
            var object_name = transform.parent.GetChild(index - 1).gameObject;

            if (object_name != null)
            {
                Label.text = object_name.name;
            }
        }
    }
}
