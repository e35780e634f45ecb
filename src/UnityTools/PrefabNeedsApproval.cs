/*
 * Component with no fields or methods; attaching it only tags an object by type.
 */
using UnityEngine;

namespace UnityTools
{
  public class PrefabNeedsApproval : MonoBehaviour
  {
  }
}
