/*
 * Status component for tactical actors. It records its owner on initialization and refuses new
 * statuses once that actor is dead. It passes turn start and end to applied turn-based statuses,
 * and removes all statuses when the actor leaves play while the level is playing.
 */
using System.Linq;
using Base.Entities.Statuses;

namespace PhoenixPoint.Tactical.Entities.Statuses;

public class TacStatusComponent : Base.Entities.Statuses.StatusComponent, ITurnBased, Base.Entities.IActorLifecycleListener
{
	public TacStatusComponentDef TacStatusComponentDef => Base.Defs.DefineableExtensions.Def<TacStatusComponentDef>(this);

	public TacticalActorBase TacticalActorBase { get; protected set; }

	public int TurnNumber => TacticalActorBase.TurnNumber;

	public void OnActorInitialized(Base.Entities.ActorComponent actor)
	{
		// Must run before other members, since TurnNumber, ApplyStatus and the turn methods read
		// the owner through this property.
		TacticalActorBase = (TacticalActorBase)(object)actor;
	}

	public void OnStatusValueChanged(TacStatus status)
	{
		OnStatusChanged();
	}

	public void OnActorEnteredPlay(Base.Entities.ActorComponent actor)
	{
	}

	public void OnActorExitedPlay(Base.Entities.ActorComponent actor)
	{
		if (Base.Core.GameUtl.CurrentLevel()?.IsPlaying ?? false)
		{
			UnapplyAllStatuses();
		}
	}

	public override void ApplyStatus(Status status)
	{
		if (TacticalActorBase.IsDead)
		{
			return;
		}
		base.ApplyStatus(status);
	}

	public void StartTurn()
	{
		// Looping over a copied array lets turn callbacks add or remove statuses without changing
		// the sequence being iterated.
		Status[] statusesSnapshot = Enumerable.ToArray(Statuses);
		foreach (Status status in statusesSnapshot)
		{
			if (status is ITurnBased && status.Applied)
			{
				((ITurnBased)status).StartTurn();
			}
		}
	}

	public void EndTurn()
	{
		// Same snapshot as StartTurn; statuses that are no longer applied are skipped.
		Status[] statusesSnapshot = Enumerable.ToArray(Statuses);
		foreach (Status status in statusesSnapshot)
		{
			if (status is ITurnBased && status.Applied)
			{
				((ITurnBased)status).EndTurn();
			}
		}
	}
}
