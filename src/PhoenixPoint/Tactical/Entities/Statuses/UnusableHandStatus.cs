/*
 * Status with a constant value of 1 that, when applied, marks the owning actor's usable hands for
 * recalculation.
 */
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Statuses;

[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
public class UnusableHandStatus : TacStatus
{
	public override float Value => 1f;

	public override void OnApply(Base.Entities.Statuses.StatusComponent statusComponent)
	{
		base.OnApply(statusComponent);
		TacticalActor.SetUsableHandsDirty();
	}
}
