using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	/// <summary>
	/// Represents a shield item defending the actor when in use.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class ShieldDeployedStatus : TacStatus
	{
		/// <summary>
		/// Direction the shield faces, serialized with the status.
		/// </summary>
		[SerializeMember]
		public Vector3 DeployDirection;

		public ShieldDeployedStatusDef ShieldDeployedStatusDef => (ShieldDeployedStatusDef)BaseDef;

		/// <summary>
		/// Set on re-apply so the first move event after it is ignored once, and does not drop the
		/// shield.
		/// </summary>
		private bool _doNotRequestUnapply;
		
		private Equipment _sourceEquipment;

		/// <summary>
		/// Called when status gets applied to a <see cref="P:Base.Entities.Statuses.Status.Target" />.
		/// </summary>
		/// <param name="statusComponent">The <see cref="P:Base.Entities.Statuses.Status.StatusComponent" /> that applied the status.</param>
		public override void OnApply(StatusComponent statusComponent)
		{
			// Applied is read before base.OnApply so a re-apply can be told apart from a first
			// apply.
			_doNotRequestUnapply = Applied;
			base.OnApply(statusComponent);

			TacticalActor.Animator.SetBool("ShieldDeploy", true);

			// Assumes the status source resolves to an equipment; a null result would throw on the
			// subscription.
			_sourceEquipment = GetSourceEquipment();
			_sourceEquipment.Detached -= OnDetached;
			_sourceEquipment.Detached += OnDetached;
			
			// Any move by this actor removes the shield; moves by other actors are filtered out in
			// the handler.
			TacticalActor.TacticalLevel.ActorMovedEvent -= OnActorMoved;
			TacticalActor.TacticalLevel.ActorMovedEvent += OnActorMoved;
		}

		/// <summary>
		/// Called when status gets unapplied from a <see cref="P:Base.Entities.Statuses.Status.Target" />.
		/// </summary>
		public override void OnUnapply()
		{
			base.OnUnapply();
			TacticalActor.Animator.SetBool("ShieldDeploy", false);
			// Unsubscribes the same handlers added in OnApply so the status holds no event
			// references after removal.
			_sourceEquipment.Detached -= OnDetached;
			TacticalActor.TacticalLevel.ActorMovedEvent -= OnActorMoved;
		}

		private void OnActorMoved(TacticalActorBase actor, Vector3 prevpos, Quaternion prevrot)
		{
			if (actor == TacticalActor)
			{
				if (_doNotRequestUnapply)
				{
					_doNotRequestUnapply = false;
					return;
				}

				RequestUnapply(StatusComponent);
			}
		}

		/// <summary>
		/// Detaching the source equipment drops the shield.
		/// </summary>
		private void OnDetached(Addon addon)
		{
			RequestUnapply(StatusComponent);
		}
	}
}
