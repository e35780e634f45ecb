/*
 * Shows queued achievement ids one at a time in a UI panel that slides left by its own width,
 * holds, then slides back. ShowAchievment queues an achievement and activates the object. Update
 * then runs a small state machine in _state (-1 idle, 0 slide out, 1 hold, 2 slide back), timed by
 * _time, and deactivates the object once the queue is empty.
 */
using Base.Achievements;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
    public class UIModuleAchievement : MonoBehaviour
    {
        public float ShowTime = 3f;
        public float TransitionTime = 0.5f;

        public Text AchievmentName;

        /// <summary>
        /// -1 means no achievement is showing, so the next Update either dequeues one or hides the
        /// panel.
        /// </summary>
        private int _state = -1;
        private Queue<Achievement> _showAchievementQueue = new Queue<Achievement>();
        private Vector2 _startPos;
        private RectTransform _rectTransform;
        private float _time;
        private float _horizontalSize;

        public void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _startPos = _rectTransform.anchoredPosition;
            // The resting position and width are captured once here, and every slide offset is
            // computed from them.
            _horizontalSize = _rectTransform.rect.width;
        }

        public void ShowAchievment(Achievement achievement)
        {
            // Activation is needed because Unity does not call Update on inactive objects, and
            // only Update drains the queue.
            gameObject.SetActive(true);
            _showAchievementQueue.Enqueue(achievement);
        }

        private void PrepareNextAchievement(Achievement achievement)
        {
            _rectTransform.anchoredPosition = _startPos;
            AchievmentName.text = achievement.Id;
            _state = 0;
            _time = TransitionTime;
        }

        public void Update()
        {
            if (_state < 0)
            {
                if (_showAchievementQueue.Count == 0)
                {
                    gameObject.SetActive(false);
                    return;
                }
                else
                {
                    PrepareNextAchievement(_showAchievementQueue.Dequeue());
                }
            }

            // _time counts down only while positive. The first frame it drops below zero ends the
            // current phase and advances _state.
            if (_time > 0f)
            {
                _time -= Time.deltaTime;
            }
            if (_time < 0f)
            {
                _state++;
                if (_state == 1)
                {
                    _time = ShowTime;
                    // Places the panel exactly one width to the left for the hold, whatever
                    // position the last slide frame left it at.
                    _rectTransform.anchoredPosition = _startPos - new Vector2(_horizontalSize, 0f);
                }
                else
                {
                    _time = TransitionTime;
                }

                // Reaching 3 means the slide back is over, so the panel returns to idle and picks
                // up the next queued item.
                if (_state == 3)
                {
                    _state = -1;
                    return;
                }
            }

            if (_state == 1)
            {
                return;
            }

            float factor = 0f;

            if (_state == 0)
            {
                // Example with TransitionTime 0.5: with 0.125 s left, the factor is 0.75, so the
                // panel sits three quarters of its width left of the start. During the slide back,
                // the same remaining time gives 0.25.
                factor = 1f - _time / TransitionTime;
            }
            else
            {
                factor = _time / TransitionTime;
            }

            _rectTransform.anchoredPosition = _startPos - new Vector2(Mathf.Lerp(0f, _horizontalSize, factor), 0f);
        }
    }
}
