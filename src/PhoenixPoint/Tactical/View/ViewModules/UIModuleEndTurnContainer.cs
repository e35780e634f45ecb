/*
 * Wraps the end-turn button, whose clicks raise OnButtonPress. A separate method plays the
 * configured end-turn sound through the game's EventusManager. Two more methods set the end-turn
 * animation's speed parameter on the module's Animator to either a normal or a trimmed rate.
 */
using System;
using Base.Core;
using Base.Eventus;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewModules
{
    public class UIModuleEndTurnContainer : UIModuleBehavior
    {
        [LinkableUIAsset] public PhoenixGeneralButton Button;

        public string EndTurnAnimSpeedParameter = "EndTurnAnimSpeed";
        public float NormalAnimSpeed = 1f;
        /// <summary>
        /// With the default values, the trimmed rate plays the animation eight times faster than
        /// normal.
        /// </summary>
        public float TrimmedAnimSpeed = 8f;
        public event Action OnButtonPress;
        
        public BaseEventDef EndTurnHotkeySound;

        private void Awake()
        {
            Button.BaseButton.onClick.AddListener(EndTurn);
        }

        public void EndTurn()
        {
            OnButtonPress?.Invoke();
        }

        public void PlayEndTurnSound()
        {
            GameUtl.Game().GetComponent<EventusManager>().PlayEventDirect(EndTurnHotkeySound, this);
        }

        public void SetDefaultEndTurnAnimation()
        {
            Animator.SetFloat(EndTurnAnimSpeedParameter, NormalAnimSpeed);
        }
        
        public void SetTrimmedEndTurnAnimation()
        {
            Animator.SetFloat(EndTurnAnimSpeedParameter, TrimmedAnimSpeed);
        }
    }
}
