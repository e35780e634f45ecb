/*
 * Spawns geoscape site actors from instance data and swaps the component set of an existing site
 * when its type changes. SpawnSite looks up the template for the instance's site type in
 * GeoSiteTypeMappingDef.Instance and spawns the site through ActorSpawner. ChangeSiteType removes
 * the old template's behaviours, puts the new template's components on the same game object, then
 * re-initialises the site and tells its lifecycle listeners.
 */
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Geoscape.Entities
{
    public static class GeoActorSpawner
	{
		public static GeoSite SpawnSite(GeoSiteInstaceData siteInstance)
		{
			siteInstance.OverrideTransform = true;
			// Unity object truthiness: if no template is mapped for this type, an error is logged
			// and null is returned, so callers must handle a null site.
			ComponentSetDef siteTemplate = PhoenixPoint.Geoscape.Levels.GeoSiteTypeMappingDef.Instance.GetSiteTemplate(siteInstance.SiteType);
			if (siteTemplate)
			{
				return ActorSpawner.SpawnActor<GeoSite>(siteTemplate, siteInstance, true);
			}
			UnityEngine.Debug.LogError(string.Format("SitesMapping {0} does not have ComponentSetDef set for site tyoe {1}", PhoenixPoint.Geoscape.Levels.GeoSiteTypeMappingDef.Instance.name, siteInstance.SiteType));
			return null;
		}

		public static void ChangeSiteType(GeoSite site, PhoenixPoint.Common.Core.GeoSiteType siteType, bool callEnterPlay)
		{
			// When the type is unchanged, the method returns before any teardown,
			// re-initialisation or listener callback.
			if (siteType.Equals(site.Type))
			{
				return;
			}
			InstanceDataComponent.SetInstanceData<GeoSiteInstaceData>(site.gameObject, null);
			ComponentSet componentSet = site.GetComponent<ComponentSet>();
			site.OnExitPlay();
			foreach (DefineableBehavior defineableBehavior in site.GetComponents<DefineableBehavior>())
			{
				// Only behaviours whose def belongs to the current template are destroyed; the
				// site itself and any other components stay on the object.
				if (!defineableBehavior.Equals(site))
				{
					if (componentSet.SetDef.Components.Contains(defineableBehavior.BaseDef))
					{
						UnityEngine.Object.Destroy(defineableBehavior);
					}
				}
			}
			// This has to come after the destroy loop, because that loop reads the old template's
			// SetDef.
			componentSet.BaseDef = PhoenixPoint.Geoscape.Levels.GeoSiteTypeMappingDef.Instance.GetSiteTemplate(siteType);
			DefRepository defRepository = GameUtl.GameComponent<DefRepository>();
			GeoSiteDef componentDef = componentSet.SetDef.GetComponentDef<GeoSiteDef>();
			foreach (ObjectDef objectDef in componentSet.SetDef.Components)
			{
				// The GeoSiteDef is skipped because the existing site component is reused; instead
				// its def is assigned to site.BaseDef below.
				if (objectDef as GeoSiteDef == null)
				{
					defRepository.Instantiate(objectDef, site.gameObject, null, null, false);
				}
			}
			site.BaseDef = componentDef;
			site.Type = siteType;
			site.RemoveAbilitiesFromSource(site);
			site.Initialize();
			site.GeoLevel.GetComponent<BaseMap>();
			foreach (IActorLifecycleListener actorLifecycleListener in site.GetComponents<IActorLifecycleListener>())
			{
				actorLifecycleListener.OnActorInitialized(site);
			}
			// If callEnterPlay is false, the site is left initialised but not in play, after
			// OnExitPlay ran above.
			if (callEnterPlay)
			{
				site.DoEnterPlay();
			}
		}
	}
}
