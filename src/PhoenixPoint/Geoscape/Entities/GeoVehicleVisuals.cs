/*
 * Colors a vehicle model for its owning faction. It sets the light color and the material albedo,
 * then sets an emission color scaled by intensity through a property block. SetOwnerVisuals needs
 * Awake to have created the block first.
 */
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
	public class GeoVehicleVisuals : MonoBehaviour
	{
		public MeshRenderer MeshRenderer;

		public Light Light;

		private MaterialPropertyBlock _block;

		public void Awake()
		{
			this._block = new MaterialPropertyBlock();
		}

		public void SetOwnerVisuals(GeoFaction faction)
		{
			this.Light.color = faction.Def.GeoFactionViewDef.LightColor;
			// Reading .material gives this renderer its own material instance, so the tint affects
			// only this vehicle.
			this.MeshRenderer.material.color = faction.Def.GeoFactionViewDef.AlbedoColor;
			this._block.SetVector("_EmissionColor", faction.Def.GeoFactionViewDef.EmissionColor * faction.Def.GeoFactionViewDef.EmissionIntensity);
			this.MeshRenderer.SetPropertyBlock(this._block);
		}
	}
}
