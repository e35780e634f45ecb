/*
 * Plays a faction-turn banner animation. It sets the child Animator's ButtonAnimState integer to
 * the value FactionAnimBinds holds for a faction, then fires its triggers; hiding the module sets
 * the state to 0.
 */
using Base.UI;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Linq;

namespace PhoenixPoint.Tactical.View.ViewModules
{
    public class UIModuleOtherPlayerMessageModule : UIModuleBehavior
    {
        [Serializable]
        public class FactionAnimBind
        {
            /// <summary>
            /// The values are distinct powers of two and none is 0, so the 0 used for "no faction"
            /// never matches one of them.
            /// </summary>
            public enum AnimStateId
            {
                Neutral = 1,
                Environment = 1 << 1,
                Phoenix = 1 << 2,
                Anu = 1 << 4,
                NewJericho = 1 << 5,
                Synedrion = 1 << 6,
                Exalted = 1 << 7,
                Alien = 1 << 12,
            }

            public TacticalFactionDef FactionDef;
            public AnimStateId AnimState;
        }

        public FactionAnimBind[] FactionAnimBinds;

        public void SetNextFactionTurn(TacticalFactionDef factionDef, bool goToIdleState)
        {
            this.SetAnimation(factionDef, goToIdleState);
        }

        public void HideModule()
        {
            SetAnimation(null, false);
        }

        private int GetFactionStateId(TacticalFactionDef factionDef)
        {
            // A null faction gives 0; a non-null faction with no bind entry makes First throw.
            return !factionDef ? 0 : (int)FactionAnimBinds.First(b => b.FactionDef == factionDef).AnimState;
        }

        private void SetAnimation(TacticalFactionDef factionDef, bool goToIdleState)
        {
            var animator = GetComponentInChildren<UnityEngine.Animator>();
            // Nothing happens when there is no child Animator or its object is inactive in the
            // hierarchy.
            if (animator && animator.gameObject.activeInHierarchy)
            {
                animator.SetInteger("ButtonAnimState", GetFactionStateId(factionDef));
                animator.SetTrigger("ConsumeAnimation");
                if (goToIdleState)
                {
                    animator.SetTrigger("GoToIdle");
                }
            }
        }
    }
}
