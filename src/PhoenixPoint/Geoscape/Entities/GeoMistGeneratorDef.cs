/*
 * Unity asset that only stores mist spread settings: a height map, shaders for the spread passes,
 * expansion ranges in kilometres, and grid resolution and speed; the shown code reads none of
 * them.
 */
using Base.Defs;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
	[CreateAssetMenu(fileName = "GeoMistGeneratorDef", menuName = "Defs/Levels/Sites/MistGenerator")]
	public class GeoMistGeneratorDef : BaseDef
    {
		public Texture2D HeightMap;

		public Shader SpreadCalculationShader;
        public Shader MistEmitterPointsShader;
		public Shader MistRepellerPointsShader;

		public Shader ClearAlphaShader;
		public Shader GaussianBlurShader;

        public RangeData InitialMistExpansionRateKm = new RangeData(250, 350);
        public RangeData MistExpansionDecelerationKm = new RangeData(40, 60);
		public RangeData MaximumMistExpansionKm = new RangeData(1500, 2500);

		[Header("New mist expansion system")]
		[Tooltip("For visual fidelity keep ratio 2:1")]
		public Vector2Int Resolution = new Vector2Int(512, 256);
		public float EmitterRangeOnSpawn = 50;

		[Range(1f, 1.5f)]
		[Tooltip("Make terrain exponentially harder the higher the height map value")]
		public float SpreadExponent = 1.03f;

		/// <summary>
		/// The Range attribute keeps inspector edits between 1 and 10000, so a zero speed cannot be
		/// entered there.
		/// </summary>
		[Range(1, 10000)]
		public int KmPerHour = 50;
	}
}
