/*
 * Singleton def that maps site types to site templates and legacy site names to old site records.
 * Instance loads the first def of this type from the DefRepository on first access and caches it.
 * Both lookups return the first match in their list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
  [CreateAssetMenu(fileName = "GeoSiteTypeMappingDef",
    menuName = "Defs/Phoenix/GeoSiteTypeMappingDef")]
  public class GeoSiteTypeMappingDef : BaseDef
  {
    private static GeoSiteTypeMappingDef _instance;
    public GeoSitesMapper OldSitesMapper;
    public List<GeoSiteTypeMapping> SiteTypes;

    public static GeoSiteTypeMappingDef Instance
    {
      get
      {
        // The lazy load needs the DefRepository game component to be available. First throws if no
        // def of this type exists.
        if ((UnityEngine.Object) GeoSiteTypeMappingDef._instance == (UnityEngine.Object) null)
          GeoSiteTypeMappingDef._instance =
            GameUtl.GameComponent<DefRepository>().GetAllDefs<GeoSiteTypeMappingDef>().First<GeoSiteTypeMappingDef>();
        return GeoSiteTypeMappingDef._instance;
      }
    }

    /// <summary>
    /// When several mappings share a type, the earliest one in SiteTypes wins.
    /// </summary>
    public ComponentSetDef GetSiteTemplate(GeoSiteType type) =>
      ((IEnumerable<GeoSiteTypeMapping>) this.SiteTypes).FirstOrDefault<GeoSiteTypeMapping>((Func<GeoSiteTypeMapping, bool>) (p => p.Type == type)).Template;

    /// <summary>
    /// Returns the default SiteInfo when no entry has that name. Names are compared exactly, with
    /// case mattering.
    /// </summary>
    public GeoSiteSceneDef.SiteInfo GetOldSiteByName(string name) =>
      ((IEnumerable<GeoSiteSceneDef.SiteInfo>) this.OldSitesMapper.Sites).FirstOrDefault<GeoSiteSceneDef.SiteInfo>((Func<GeoSiteSceneDef.SiteInfo, bool>) (s => s.name == name));
  }
}
