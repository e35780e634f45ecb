/*
 * Scores how lit a grid cell is for an actor. Cells within range, with no blocking geometry
 * between the cell's eye point and the light's vision point, get a value from the
 * LightContribution curve that grows toward the light. On Awake the light tags itself, defaults
 * its vision point and registers with the level's LevelLightsManager; it unregisters on destroy.
 * Selection gizmos draw the range, the vision point and the curve.
 */
using Base.Core;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.TacticalLevelLights
{
	public class LevelLight : MonoBehaviour
	{
		public float Range = 1f;

		public AnimationCurve LightContribution = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		[Tooltip("This point will be used for raycasts. For best results, use the light transform itself. Optional.")]
		public Transform VisionPoint;

		[Tooltip("Additional offset to the VisionPoint transform.")]
		public Vector3 VisionPointOffset;

		/// <summary>
		/// Set in Awake to return a single hit against the BlockingAll layers, and reused for every
		/// illumination query.
		/// </summary>
		private PhysicsCast _illuminationCast = new PhysicsCast();
		public const string TAG = "LevelLight";

		public float CalculateIlluminationFactorFor(TacticalActorBase actor, Vector3 gridPos)
		{
			// The range is widened by the actor's nav agent radius. An actor without perception is
			// measured from ground level.
			float range = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(Range, actor);
			float visionHeight = actor.TacticalPerceptionBase ? actor.TacticalPerceptionBase.VisionHeight : 0f;
			return this.CalculateIlluminationFactorFor(gridPos, visionHeight, range);
		}

		internal float CalculateIlluminationFactorFor(Vector3 gridPos, float visionHeight, float lightRange)
		{
			Vector3 lightPos = base.transform.position;
			Vector3 cellPos = gridPos;
			// A cell within 1 unit vertically is flattened to the light's height, so the distance
			// is horizontal only. With the light at y 2.5 and the cell at y 2, just the horizontal
			// gap counts.
			if (Mathf.Abs(gridPos.y - lightPos.y) < 1f)
			{
				cellPos.y = lightPos.y;
			}
			float distance = Vector3.Distance(lightPos, cellPos);
			// The 0.05 tolerance lets cells slightly past the range still be scored.
			if (Utl.LesserThan(distance, lightRange, 0.05f))
			{
				// Any blocking hit on the line from the cell's eye point to the offset vision
				// point leaves the cell unlit.
				Vector3 destinationPoint = gridPos + Vector3.up * visionHeight;
				this._illuminationCast.SetLine(destinationPoint, this.VisionPoint.position + this.VisionPoint.rotation * this.VisionPointOffset);
				if (this._illuminationCast.Cast())
				{
					return 0f;
				}
				// Fraction is 1 at the light and 0 at the range edge. At distance 3 with range 4
				// it is 0.25, which the curve then maps. The clamp keeps tolerance overshoot at 0.
				float fraction = 1f - Mathf.Clamp01(distance / lightRange);
				return this.LightContribution.Evaluate(fraction);
			}
			return 0f;
		}

		private void Awake()
		{
			base.gameObject.tag = LevelLight.TAG;
			// Guarantees the illumination cast always has an endpoint.
			if (this.VisionPoint == null)
			{
				this.VisionPoint = base.transform;
			}
			LevelLightsManager levelLightsManager = GameUtl.LevelComponentOf<LevelLightsManager>(base.gameObject);
			if (levelLightsManager)
			{
				levelLightsManager.RegisterGameLight(this);
			}
			this._illuminationCast.SingleResult = true;
			this._illuminationCast.LayerMask = (int)UnityLayers.BlockingAll;
		}

		private void OnDestroy()
		{
			LevelLightsManager levelLightsManager = GameUtl.LevelComponentOf<LevelLightsManager>(base.gameObject);
			if (levelLightsManager)
			{
				levelLightsManager.UnregisterGameLight(this);
			}
		}

		private void OnDrawGizmosSelected()
		{
			Vector3 position = base.transform.position;
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(position, this.Range);
			Transform visionPoint = this.VisionPoint ? this.VisionPoint : base.transform;
			Gizmos.DrawSphere(visionPoint.position + visionPoint.rotation * this.VisionPointOffset, 0.1f);
			// Ten bands run along each grid direction. Band i spans Range*(1-i/10) to
			// Range*(1-(i+1)/10) and is shaded by the curve at i/10, so the outer tip is shaded
			// with curve(0).
			for (int i = 0; i < 10; i++)
			{
				float bandStart = i / 10f;
				float bandEnd = (i + 1) / 10f;
				float brightness = this.LightContribution.Evaluate(bandStart);
				Gizmos.color = new Color(brightness, brightness, brightness);
				foreach (Vector3 direction in TacticalMap.AllGridDirections)
				{
					Vector3 reach = direction * this.Range;
					Vector3 from = position + reach * (1f - bandStart);
					Vector3 to = position + reach * (1f - bandEnd);
					Gizmos.DrawLine(from, to);
				}
			}
		}
	}
}
