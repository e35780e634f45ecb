/*
 * Empty MonoBehaviour component that adds no fields or behavior of its own.
 */
using UnityEngine;

namespace Base.UI.Test
{
    public class UITestBehavior : MonoBehaviour
    {
    }
}
