/*
 * Unity component that holds a list of site descriptions. It can build a fresh list by wrapping
 * each GeoSiteSceneDef found on its GameObject and children.
 */
namespace PhoenixPoint.Geoscape.Entities.Sites
{
    using PhoenixPoint.Geoscape.Core;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;


    public class GeoSitesMapper : MonoBehaviour
    {
        public List<GeoSiteSceneDef.SiteInfo> Sites = new List<GeoSiteSceneDef.SiteInfo>();


        /// <summary>
        /// Returns a new list and leaves Sites unchanged; without arguments,
        /// GetComponentsInChildren skips inactive children.
        /// </summary>
        public List<GeoSiteSceneDef.SiteInfo> GetFromGameObjects()
        {
            return (from s in base.gameObject.GetComponentsInChildren<GeoSiteSceneDef>()
                    select new GeoSiteSceneDef.SiteInfo(s)).ToList<GeoSiteSceneDef.SiteInfo>();
        }
    }
}
