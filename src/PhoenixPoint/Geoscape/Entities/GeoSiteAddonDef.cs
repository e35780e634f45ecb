/*
 * Asset data for a site addon. It holds a display name, an icon and flags for refilling and radar,
 * plus radar options for revealing alien bases and inspecting sites on reveal.
 */
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities;

[CreateAssetMenu(fileName = "GeoSiteAddonDef", menuName = "Defs/Entities/GeoSiteAddon")]
[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
public class GeoSiteAddonDef : BaseDef
{
	public LocalizedTextBind AddonName;

	public Sprite SiteIcon;

	[Tooltip("TODO: Change ")]
	public bool Refill;

	public bool Radar;

	[Header("Radar setup: (TODO: Change when refilling is removed or separate radar and refill into separate defs)")]
	public bool RevealAlienBases;

	public bool InspectSitesOnReveal;
}
