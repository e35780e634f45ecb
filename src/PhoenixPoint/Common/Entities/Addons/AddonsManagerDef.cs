/*
 * A def asset, creatable from the editor menu, that gives an addons manager its skeleton chassis
 * addon def, rig object, tags and root motion node name.
 */
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
  [CreateAssetMenu(fileName = "AddonsManagerDef", menuName = "Defs/Characters/AddonsManager")]
  public class AddonsManagerDef : BaseDef
  {
    public AddonDef SkeletonChassisAddonDef;
    public GameObject Rig;
    public GameTagsList Tags;
    public string RootMotionNodeName = "";
  }
}
