/*
 * Empty component that is flagged to run in the editor as well as in play.
 */
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
    [ExecuteInEditMode]
    public class BoundsUpdater : MonoBehaviour
    {
    }
}
