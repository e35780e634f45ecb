/*
 * Shows the infiltrator vignette while the selected actor has the stealth status, and rechecks it
 * whenever that actor's statuses change.
 */
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;

using UnityEngine;
using Base.UI;

namespace PhoenixPoint.Tactical.View.ViewModules
{
    /// <summary>
    /// View module controlling special screen effects
    /// </summary>
    public class UIModuleScreenEffects : UIModuleBehavior
    {
        [Header("Linkable objects")] 
        [LinkableUIAsset]
        public GameObject InfiltratorVignette;
        
        public TacStatusDef StealthStatusDef;

        private TacticalActor _selectedActor;

        public void SetSelectedActor(TacticalActor actor)
        {
            // The previous actor is unsubscribed before the new one is subscribed, so only the
            // selected actor's status changes call SetVisuals; a null actor on either side is
            // skipped.
            UnSubscribeFromEvents(_selectedActor);
            SubscribeToEvents(actor);
            _selectedActor = actor;

            SetVisuals();
        }

        private void SubscribeToEvents(TacticalActor actor)
        {
            if (actor == null)
                return;

            actor.Status.OnStatusesChanged += SetVisuals;
        }

        private void UnSubscribeFromEvents(TacticalActor actor)
        {
            if (actor == null)
                return;

            actor.Status.OnStatusesChanged -= SetVisuals;
        }

        private void SetVisuals()
        {
            // Hiding the vignette first means a null actor, or one without the status, always ends
            // with it off.
            InfiltratorVignette.SetActive(false);

            if (_selectedActor == null)
                return;

            if (_selectedActor.HasStatus(StealthStatusDef))
            {
                InfiltratorVignette.SetActive(true);
            }
        }
    }
}
