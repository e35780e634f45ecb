/*
 * Serializable data for one haven, covering its texts, environment tag, encounter ID, attitude
 * toward Phoenix, site tag and zone defs.
 */
using System;
using System.Collections.Generic;
using Base.UI;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Geoscape.Entities.Sites;

namespace PhoenixPoint.Geoscape.Levels
{
  [Serializable]
  public class HavenSetting
  {
    public LocalizedTextBind HavenName;
    public LocalizedTextBind HavenMotto;
    public MissionTagDef HavenEnvironmentTag;
    public LocalizedTextBind LeaderName;
    public string EncounterID;
    public int AttitudeToPhoenix;
    public string SiteTag;
    public List<GeoHavenZoneDef> Zones = new List<GeoHavenZoneDef>();
  }
}
