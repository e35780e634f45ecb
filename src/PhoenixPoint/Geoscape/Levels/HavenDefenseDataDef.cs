/*
 * Asset def that holds the numbers used to size haven defense deployments.
 */
using Base.Defs;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
  [CreateAssetMenu(fileName = "HavenDefenseDataDef ",
    menuName = "Defs/Levels/Missions/HavenDefenseDataDef")]
  public class HavenDefenseDataDef : BaseDef
  {
    public int BaseDeployment = 1000;
    public float PopulationInDeployment = 0.4f;
  }
}
