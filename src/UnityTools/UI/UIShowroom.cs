/*
 * Declares two empty MonoBehaviours; the display one also runs in edit mode through ExecuteAlways.
 */
using UnityEngine;

namespace UnityTools.UI
{
    [ExecuteAlways]
    public class UIShowroomDisplay : MonoBehaviour
    {
    }

    public class UIShowroomElementComponent : MonoBehaviour
    {
    }
}
