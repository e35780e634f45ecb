/*
 * Fires the selected actor's selected weapon at the actor clicked in snapshot view. OnSelect picks
 * whatever is under the cursor and checks that the weapon's default shoot ability is enabled. It
 * lets the weapon adjust the target, then activates the ability and pushes a waiting state.
 */
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public class UIStateSnapshot
        : TacticalViewState
    {
        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("Snapshot");
            Context.View.SetInputState("Snapshot");
        }

        protected override void OnSelect()
        {
            SelectionInfo selectionInfo = Context.View.SelectAtCursor();
            // Clicks that hit no actor do nothing.
            if (selectionInfo.Actor != null)
            {
                Weapon weapon = Context.View.SelectedActor.Equipments.SelectedWeapon;
                // The no-valid-targets disabled state is ignored in this check, and GetShootTarget
                // below decides whether the built target works.
                if (weapon?.DefaultShootAbility != null && weapon.DefaultShootAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
                {
                    TacticalAbilityTarget target = new TacticalAbilityTarget(selectionInfo.Actor, AttackType.Regular)
                    {
                        TacticalItem = selectionInfo.Item
                    };
                    // A null result means no shot, and this state stays active.
                    target = weapon.GetShootTarget(target, null);
                    if (target != null)
                    {
                        weapon.DefaultShootAbility.Activate(target);
                        // PushOnTop keeps this state under the waiting state rather than clearing
                        // the stack.
                        SwitchToState(new UIStateWaiting(), Base.UI.StateStackAction.PushOnTop);
                    }
                }
            }
        }

        protected override void ExitState()
        {
        }

        protected override void UpdateState()
        {
        }
    }
}
