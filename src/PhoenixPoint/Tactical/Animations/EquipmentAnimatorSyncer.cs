/*
 * An animator state behaviour that forwards state enter and exit to the actor's equipment. On each
 * edge it finds the TacticalActor owning the animator and walks the TacticalItems enumerated by
 * its root addon. It then applies the configured parameter def to each item's side animator.
 */
using System.Linq;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Animations
{
	public class EquipmentAnimatorSyncer : StateMachineBehaviour
	{
		public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
		{
			// No def configured means this edge is not forwarded.
			if (this.StateEnterEventDef == null)
			{
				return;
			}
			// Items without a side animator, or whose side animator lacks the parameter, are
			// filtered out, so only animators declaring it are written.
			foreach (TacticalItem tacticalItem in from item in TacUtil.GetActorFromTransform<TacticalActor>(animator.transform).AddonsManager.RootAddon.OfType<TacticalItem>()
			where item.SideAnimator && this.StateEnterEventDef.AnimatorHasParam(item.SideAnimator)
			select item)
			{
				this.StateEnterEventDef.SetAnimatorParam(tacticalItem.SideAnimator);
			}
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
		{
			if (this.StateExitEventDef == null)
			{
				return;
			}
			foreach (TacticalItem tacticalItem in from item in TacUtil.GetActorFromTransform<TacticalActor>(animator.transform).AddonsManager.RootAddon.OfType<TacticalItem>()
			where item.SideAnimator && this.StateExitEventDef.AnimatorHasParam(item.SideAnimator)
			select item)
			{
				this.StateExitEventDef.SetAnimatorParam(tacticalItem.SideAnimator);
			}
		}

		public AnimatorParamDef StateEnterEventDef;

		public AnimatorParamDef StateExitEventDef;
	}
}
