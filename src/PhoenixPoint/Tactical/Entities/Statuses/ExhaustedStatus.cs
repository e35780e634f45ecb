/*
 * Switches the actor's animator into the exhausted state on apply by clearing the Preparing flag
 * and setting Exhausted; ExhaustedStatusDef holds no data of its own and is tied to this status
 * through DefTarget.
 */
using Base.Defs;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Core;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class ExhaustedStatus : TacStatus
	{
		public ExhaustedStatusDef ExhaustedStatusDef => (ExhaustedStatusDef)BaseDef;

		public override void OnApply(StatusComponent statusComponent)
		{
			base.OnApply(statusComponent);
			TacticalActor.Animator.SetBool("Preparing", false);
			TacticalActor.Animator.SetBool("Exhausted", true);
		}
	}
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "ExhaustedStatusDef", menuName = "Defs/Statuses/ExhaustedStatus")]
	[DefTarget(typeof(ExhaustedStatus))]
	public class ExhaustedStatusDef : TacStatusDef
	{
	}
}
