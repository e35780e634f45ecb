/*
 * An empty MonoBehaviour: attaching it adds a component with no data or behaviour.
 */
using UnityEngine;

namespace UnityTools.CollisionTools
{
    public class CollisionSourceReferences : MonoBehaviour
    {
    }
}
