/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace UnityTools
{
    public class ShowColliders : MonoBehaviour
    {
    }
}
