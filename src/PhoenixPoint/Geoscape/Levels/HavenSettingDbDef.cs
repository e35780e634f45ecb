/*
 * Asset def that holds the list of HavenSetting entries, which starts out empty.
 */
using System.Collections.Generic;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
  [CreateAssetMenu(fileName = "HavenSettingDbDef ", menuName = "Defs/Levels/HavenSettingDbDef")]
  public class HavenSettingDbDef : BaseDef
  {
    public List<HavenSetting> HavenSettings = new List<HavenSetting>();
  }
}
