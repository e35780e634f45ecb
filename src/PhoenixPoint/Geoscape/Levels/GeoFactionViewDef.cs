/*
 * Holds per-faction presentation assets: haven materials, the faction colour, vehicle tint and
 * emission settings, base and leader icons and the leader name. GeoFactionDef forwards its haven
 * materials, colour and default base icon from here.
 */
using System;
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
	/// <summary>
	/// Contains info for the UI - visuals, lore and such.
	/// </summary>
	[CreateAssetMenu(fileName = "GeoFactionViewDef", menuName = "Defs/Levels/GeoFactions/GeoFactionView")]
	public class GeoFactionViewDef : BaseDef
	{
		[Header("Visuals:")]
		public Material HavenMaterial;

		public Material HavenDestroyedMaterial;

		public Color FactionColor;

		[Header("Vehicle visuals:")]
		public Color AlbedoColor = Color.white;

		public Color EmissionColor = Color.white;

		/// <summary>
		/// The Range attribute only bounds the inspector slider; code assignments are not clamped.
		/// </summary>
		[Range(-10f, 10f)]
		public float EmissionIntensity = 1f;

		public Color LightColor = Color.white;

		[Header("Other:")]
		public Sprite DefaultBaseIcon;

		public Sprite DefaultBaseIconLarge;

		public LocalizedTextBind LeaderName;

		public Sprite LeaderArtIcon;

		public Sprite FactionIcon;
	}
}
