/*
 * Drives the geoscape clock widget: buttons pause or resume the level Timing and step its Scale
 * through PresetTimes, while Update redraws time, date and minute hand whenever the shown DateTime
 * changes. Changes only set two dirty flags, which Update consumes to refresh the play/pause
 * graphics, animator parameters and speed label. Init has to run first, because _levelTiming stays
 * null until then and Update does nothing. Pause and speed changes are also announced through two
 * events.
 */
using Base;
using Base.Core;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.View.ViewControllers;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;


namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleTimeControl : UIModuleBehavior
    {
        /// <summary>
        /// Index into PresetTimes and SpeedNames; the Range attribute only bounds it in the
        /// inspector.
        /// </summary>
        [Range(0, 2)]
        public int SelectedPresetTime = 1;

        public long[] PresetTimes;

        /// <summary>
        /// SpeedNames needs one entry more than PresetTimes: the entry at index PresetTimes.Length
        /// is the label shown while paused.
        /// </summary>
        [Header("Displayed time speeds - need to match with PresetTimes")]
        public List<LocalizedTextBind> SpeedNames = new List<LocalizedTextBind>();

        [Header("Linkable objects")]
        [LinkableUIAsset]
        public Text TimerSpeed;
        [LinkableUIAsset]
        public Text TimerHrsMins;
        [LinkableUIAsset]
        public Text TimerDMY;

        [LinkableUIAsset]
        public Image MinutesHand;

        [LinkableUIAsset]
        public Image TimerButtonPlayGraphic;
        [LinkableUIAsset]
        public Image TimerButtonPauseGraphic;

        [LinkableUIAsset]
        public PhoenixGeneralButton PauseTimeButton;
        [LinkableUIAsset]
        public PhoenixGeneralButton DecreaseTimeButton;
        [LinkableUIAsset]
        public PhoenixGeneralButton IncreaseTimeButton;

        [LinkableUIAsset]
        public GameObject PausedTimeText;
        [LinkableUIAsset]
        public GameObject PlayHighlight;

        private bool _isVisible = true;

        private Timing _levelTiming;

        private Animator _animator;
        /// <summary>
        /// Last drawn date; the text and hand are redrawn only when the clock differs from it.
        /// </summary>
        private DateTime _showingDate;

        /// <summary>
        /// Dirty flags set by pause and speed changes and cleared once Update has redrawn that
        /// state.
        /// </summary>
        private bool _updatePausedState;
        private bool _updateTimeSpeedState;

        public event TimePauseChangeDelegate OnTimePauseChangeRequested;
        public event TimeSpeedChangeDelegate OnTimeSpeedChangeRequested;

        private void Awake()
        {
            PauseTimeButton.BaseButton.onClick.AddListener(OnPauseTimeKeyPressed);
            DecreaseTimeButton.BaseButton.onClick.AddListener(OnTimeDecrease);
            IncreaseTimeButton.BaseButton.onClick.AddListener(OnTimeIncrease);

            _animator = GetComponent<Animator>();
        }

        public void Init(GeoscapeViewContext context)
        {
            // Only the first Init captures Timing; later calls keep it even when given another
            // context.
            if (_levelTiming == null)
            {
                _levelTiming = context.Level.Timing;
            }
            for (int i = 0, count = PresetTimes.Length; i < count; i++)
            {
                // Matches the current scale to a preset; if none matches, SelectedPresetTime keeps
                // its value and UpdateSelectedTime then forces Scale to that preset.
                if (Utl.Equals(_levelTiming.Scale, PresetTimes[i]))
                {
                    SelectedPresetTime = i;
                    break;
                }
            }
            _updatePausedState = true;
            _updateTimeSpeedState = true;
            UpdateSelectedTime();
        }

        public void SetVisible(bool visible)
        {
            if (_isVisible == visible)
            {
                return;
            }

            _isVisible = visible;

            // Toggles the children rather than this object, so the component stays active and
            // Update resumes once visible again.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(_isVisible);
            }
        }

        private void Update()
        {
            if (_levelTiming == null)
            {
                return;
            }

            if (!_isVisible)
            {
                return;
            }

            DateTime dateTime = _levelTiming.Now.DateTime;
            if (_showingDate != dateTime)
            {
                _showingDate = dateTime;
                TimerHrsMins.SetText(_showingDate.ToString("HH:mm", CultureInfo.InvariantCulture));
                TimerDMY.SetText(_showingDate.ToString("dd.MM.yyyy"));

                UpdateHourHands(_showingDate);
            }

            if (_updatePausedState)
            {
                SetTimerPausedState();
                // The speed label and animator depend on the paused state, so a pause change
                // forces their refresh too.
                _updateTimeSpeedState = true;
            }
            if (_updateTimeSpeedState)
            {
                SetTimerSpeedState();
            }
        }

        public void OnPauseTimeKeyPressed()
        {
            PauseTimeButton.ResetButtonAnimations();
            OnPauseTime(!_levelTiming.Paused);
        }

        private void OnPauseTime(bool pause)
        {
            _updatePausedState = true;
            _levelTiming.Paused = pause;
            OnTimePauseChangeRequested?.Invoke(pause);
        }

        public void OnTimeIncrease()
        {
            ChangeTime(increase: true);
            // The event carries the index after clamping, so at the top preset it still fires with
            // an unchanged index.
            OnTimeSpeedChangeRequested?.Invoke(SelectedPresetTime);
        }

        public void OnTimeDecrease()
        {
            ChangeTime(increase: false);
            OnTimeSpeedChangeRequested?.Invoke(SelectedPresetTime);
        }

        public void SetTimeState(bool isLevelPaused)
        {
            OnPauseTime(isLevelPaused);
        }

        private void ChangeTime(bool increase)
        {
            if (increase)
            {
                // Clamped at both ends: with three presets, stepping up from index 2 stays at 2
                // and stepping down from 0 stays at 0.
                SelectedPresetTime = Mathf.Clamp(SelectedPresetTime + 1, 0, PresetTimes.Length - 1);
            }
            else
            {
                SelectedPresetTime = Mathf.Clamp(SelectedPresetTime - 1, 0, PresetTimes.Length - 1);
            }
            UpdateSelectedTime();
        }

        private void SetTimerPausedState()
        {
            PausedTimeText.SetActive(_levelTiming.Paused);
            TimerButtonPlayGraphic.gameObject.SetActive(!_levelTiming.Paused);
            TimerButtonPauseGraphic.gameObject.SetActive(_levelTiming.Paused);

            _updatePausedState = false;
        }

        private void SetTimerSpeedState()
        {
            if (_animator.isActiveAndEnabled)
            {
                // Parameters are set only while the animator is active, yet the flag below is
                // still cleared, so a skipped update waits for the next change.
                _animator.SetInteger("TimeMode", SelectedPresetTime);
                _animator.SetBool("IsPaused", _levelTiming.Paused);
            }
            if (_levelTiming.Paused)
            {
                // Uses the extra paused entry past the last preset.
                TimerSpeed.text = SpeedNames[PresetTimes.Length].Localize();
            }
            else
            {
                TimerSpeed.text = SpeedNames[SelectedPresetTime].Localize();
            }
            _updateTimeSpeedState = false;
        }

        private void UpdateHourHands(DateTime time)
        {
            // Integer arithmetic gives -6 degrees per minute, so minute 15 turns the hand to -90
            // degrees about z; hours are ignored.
            float angle = -360 / 60 * time.Minute;
            MinutesHand.rectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
        }

        private void UpdateSelectedTime()
        {
            // Writing Scale here is what actually changes game speed; the flag only refreshes the
            // display.
            _levelTiming.Scale = (float)PresetTimes[SelectedPresetTime];
            _updateTimeSpeedState = true;
        }

        public delegate void TimePauseChangeDelegate(bool pause);

        public delegate void TimeSpeedChangeDelegate(int speed);

        public void OnValidate()
        {
            ValidateObject();
        }
    }
}
