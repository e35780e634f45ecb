/*
 * Tuning data for HolographicStatus, read when the status is applied.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "HolographicStatusDef", menuName = "Defs/Statuses/HolographicStatus")]
	[DontCreateDefaultDefInstance]
	[DefTarget(typeof(HolographicStatus))]
	public class HolographicStatusDef : TacStatusDef
	{
		/// <summary>
		/// Added to DeploymentCost only when the actor is a TacticalActor.
		/// </summary>
		public int DeploymentCostIncrease;

		/// <summary>
		/// When null, the actor's shader is left unchanged.
		/// </summary>
		public Shader HolographicShader;

		public bool DestroyColliders = true;
	}
}
