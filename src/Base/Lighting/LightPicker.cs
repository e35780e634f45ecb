/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using Base.Utils;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using UnityEngine;

namespace Base.Lighting
{
    public class LightPicker : MonoBehaviour
    {
    }
}
