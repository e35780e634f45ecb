/*
 * Empty component that also runs in edit mode; LightingManager requires it.
 */
using UnityEngine;

namespace Base.Lighting
{
    [ExecuteInEditMode]
    public class LightingManagerUpdater : MonoBehaviour
    {
    }
}
