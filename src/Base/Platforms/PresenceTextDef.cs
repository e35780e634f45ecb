/*
 * Def asset that pairs a presence text Id with an Xbox Live id and can be created from the Unity
 * asset menu.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Platforms
{
  [DontCreateDefaultDefInstance, CreateAssetMenu(fileName = "PresenceTextDef", menuName = "Defs/Platforms/PresenceText")]
  public class PresenceTextDef : BaseDef {
    public string Id;
    public string XboxLiveId;
  }
}
