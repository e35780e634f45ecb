/*
 * Free-camera shooting state that collects several aimed positions before firing a multi-target
 * ability. Each confirm stores the current target position at the next index and relabels the
 * button from the ability's text list, or with the shoot ability's name once the list runs out.
 * When TargetsCount positions are stored, the next confirm builds one target at their average,
 * with one sub-target per position, and activates the ability while clearing the state stack.
 * Cancel steps back one position, or leaves the state when none is stored.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Input;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public class UIStateFirstPersonMultiTargetSelection : UIStateFreeCam
    {
        /// <summary>
        /// Index of the last stored position; -1 means none yet. EnterState resets it.
        /// </summary>
        private int _lastSelectedTargetIndex;
        private Vector3[] _targetPositions;
        protected override bool ProcessBackToPreviousState => false;
        private string[] _buttonTexts => _shootAbility.TacticalAbilityDef.ViewElementDef.MultiTargetSelectionButtonTexts;

        public UIStateFirstPersonMultiTargetSelection(TacticalAbility selectedAbility, TacticalActor shootOrigin,
            TacticalActorBase selectedEnemy, List<TacticalAbilityTarget> selectedValidShoots,
            UIStateShoot sendingState) : base(selectedAbility, shootOrigin, selectedEnemy, selectedValidShoots, sendingState)
        {
        }

        protected override void EnterState()
        {
            base.EnterState();
            _lastSelectedTargetIndex = -1;
            // One slot per target the ability needs. The first label read here means the text list
            // must have at least one entry.
            _targetPositions = new Vector3[_shootAbility.TargetsCount];
            _abilityConfirmationButtonModule.SetButtonText(_buttonTexts[0]);
        }

        protected override void OnAbilityButtonClicked()
        {
            // With TargetsCount 2, the first two confirms store positions at indexes 0 and 1, and
            // the third reaches 2 and fires.
            _lastSelectedTargetIndex++;
            if (_lastSelectedTargetIndex == _shootAbility.TargetsCount)
            {
                var target = new TacticalAbilityTarget
                {
                    PositionToApply = _targetPositions.GetAverage(),
                    ShootFromPos = ShootPosition,
                    AttackType = _shootAbility.AttackType
                };

                target.MultiAbilityTargets = new List<TacticalAbilityTarget>(_targetPositions.Length);
                for (int i = 0; i < _targetPositions.Length; i++)
                {
                    var trg = new TacticalAbilityTarget
                    {
                        PositionToApply = _targetPositions[i],
                        ShootFromPos = ShootPosition,
                        AttackType = _shootAbility.AttackType
                    };
                    target.MultiAbilityTargets.Add(trg);
                }

                ActivateAbility(_shootAbility, target, StateStackAction.ClearStackAndPush, null);
            }
            else
            {
                Vector3 targetPos = GetTargetPos();
                _targetPositions[_lastSelectedTargetIndex] = targetPos;

                // Names the next step from the list while it has entries, otherwise shows the
                // shoot ability's name.
                if (_lastSelectedTargetIndex + 1 < _buttonTexts.Length)
                {
                    _abilityConfirmationButtonModule.SetButtonText(_buttonTexts[_lastSelectedTargetIndex + 1]);
                   
                }
                else
                {
                    _abilityConfirmationButtonModule.SetButtonText(_shootAbility.ShootAbilityDef.ViewElementDef.DisplayName1.Localize(null));
           
                }
            }
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            bool consumed = false;

            if (ev.Type == InputEventType.Pressed)
            {
                if (ev.Name == "Select")
                {
                    // Pressing Select runs the confirm step once per press.
                    OnAbilityButtonClicked(); // Simulate player input.

                    consumed = true;
                }
                else if (ev.Name == "Cancel")
                {
                    // Stepping back leaves the old position in the array; the next confirm
                    // overwrites it.
                    if (_lastSelectedTargetIndex > -1)
                    {
                        _lastSelectedTargetIndex--;
                        _abilityConfirmationButtonModule.SetButtonText(_lastSelectedTargetIndex + 1 < _buttonTexts.Length
                            ? _buttonTexts[_lastSelectedTargetIndex + 1]
                            : _shootAbility.ShootAbilityDef.ViewElementDef.DisplayName1.Localize(null));
                    }
                    else
                    {
                        SwitchToPreviousState();
                    }

                    consumed = true;
                }
				else if (ev.Name == "PrevAbility")
				{
                    // Ability cycling is not marked consumed, so these presses still return false.
                    _abilitiesModule.CyclePrevAbility();
				}
				else if (ev.Name == "NextAbility")
				{
					_abilitiesModule.CycleNextAbility();
				}
            }

            return consumed;
        }
    }
}
