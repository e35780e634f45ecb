/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;
using RootMotion.FinalIK;
using Object = UnityEngine.Object;

namespace UnityTools
{
    public class TransformStructureDrawer : MonoBehaviour
    {
    }
}
