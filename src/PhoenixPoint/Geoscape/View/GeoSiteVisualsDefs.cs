/*
 * Holds the materials and prefabs for drawing geoscape sites, haven addons and mission markers,
 * and picks among them by site state. The static Instance property loads the first asset of this
 * type from the DefRepository the first time it is read while the application is playing, then
 * caches it. Outside play mode it returns only what is already cached, which may be null. The Get
 * methods turn a site's state, together with a faction, an alien base type or an occupancy flag,
 * into a material. GetMissionPrefab turns a mission into its marker prefab.
 */
using Base;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    [CreateAssetMenu(fileName = "GeoSiteVisuals", menuName = "Defs/Phoenix/Geo Site Visuals", order = 999)]
    public class GeoSiteVisualsDefs : BaseDef
    {
        /// <summary>
        /// Cached asset returned by Instance. Only the Instance getter assigns it.
        /// </summary>
        private static GeoSiteVisualsDefs _instance;

        [Header("Site Elements:")]
        public GeoSiteAddonVisualsController AddonVisualsPrefab;

        [Header("Sites:")]
        public Material Unknown;
        public Material PhoenixBaseFree;
        public Material PhoenixBaseOccupied;
        public Material PhoenixBaseDestroyed;
        public Material ScavengingSite;
        public Material ScavengingSiteDestroyed;
        public Material ExplorationSite;
        public Material ExplorationSiteDestroyed;

        [Header("Haven Addons:")]
        public GameObject MistRepellerAddonPrefab;
        public GameObject TempleOfExaltedAddonPrefab;
        public GameObject FortressOfWestAddonPrefab;
        public GameObject SateliteUplinkAddonPrefab;
        public GameObject MoonLauncherAddonPrefab;
        public GameObject MissionaryCenterAddonPrefab;

        [Header("Missions:")]
        public GeoUpdatedableMissionVisualsController HavenDefenseVisualsPrefab;
        public GeoDiplomaticObjectiveVisualsController DiplomaticObjectiveVisualsPrefab;

        [Header("Editor:")]
        public Material FilteredOut;

        [Header("DEBUG:")]
        public Material Hidden;

        public static GeoSiteVisualsDefs Instance
        {
            get
            {
                // The boolean test on a UnityEngine.Object is false for a destroyed object as well
                // as for null, so a destroyed cached asset is loaded again. First() throws if the
                // repository holds no def of this type.
                if (!_instance && Application.isPlaying)
                {
                    _instance = GameUtl.GameComponent<DefRepository>().GetAllDefs<GeoSiteVisualsDefs>().First();
                }

                return _instance;
            }
        }

        /// <summary>
        /// A destroyed state takes priority over occupancy; an unoccupied base gets
        /// PhoenixBaseFree.
        /// </summary>
        public Material GetPhoenixBase(bool occupied, GeoSiteState state)
        {
            if (state == GeoSiteState.Destroyed)
            {
                return PhoenixBaseDestroyed;
            }
            else if (!occupied)
            {
                return PhoenixBaseFree;
            }
            else
            {
                return PhoenixBaseOccupied;
            }
        }

        public Material GetHavenByFaction(GeoFactionDef faction, GeoSiteState state)
        {
            // Only Functioning gets the live material. Every other state gets
            // HavenDestroyedMaterial. The faction must not be null.
            if (state == GeoSiteState.Functioning)
                return faction.HavenMaterial;

            return faction.HavenDestroyedMaterial;
        }

        public Material GetAlienBaseByType(GeoAlienBaseTypeDef baseType, GeoSiteState state)
        {
            // A null baseType gives a null material in either branch instead of throwing.
            if (state == GeoSiteState.Functioning)
                return baseType?.BaseMaterial;

            return baseType?.BaseDestroyedMaterial;
        }

        public GeoUpdatedableMissionVisualsController GetMissionPrefab(GeoMission mission)
        {
            // Only GeoUpdateableMission instances get the haven defense prefab. Any other mission
            // type, and null (for which "is" is false), gives null.
            if (mission is GeoUpdateableMission)
                return HavenDefenseVisualsPrefab;

            return null;
        }
    }
}
