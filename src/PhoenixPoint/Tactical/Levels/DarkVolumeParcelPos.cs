/*
 * Empty component with no members; it only forces a MeshRenderer onto its GameObject.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
    [RequireComponent(typeof(MeshRenderer))]
    public class DarkVolumeParcelPos : MonoBehaviour
    {
    }
}
