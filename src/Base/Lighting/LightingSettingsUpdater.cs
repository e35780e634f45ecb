/*
 * Empty component that also runs in edit mode; LightingSettings requires it.
 */
using UnityEngine;

namespace Base.Lighting
{
    [ExecuteInEditMode]
    public class LightingSettingsUpdater : MonoBehaviour
    {
    }
}
