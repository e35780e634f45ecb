/*
 * Runs a scrolling credits screen. Start clears whatever sits under ScrollingContent and
 * instantiates ContentPrefabs there in list order. Restart resets the timers, shows the first
 * background sprite and sets the starting scroll value. Update then waits DelayScrollSeconds,
 * advances the scroll by ScrollSpeed times SpeedMultiplier each second and publishes it as the
 * global shader float "_CreditsScrollAmount". It also cycles the background sprites on a timer.
 * Once the scroll passes the content height it pauses and raises OnScrollFinished. The content is
 * moved only through that shader value, never through its transform.
 */
using Base.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
    public class UIModuleCredits : UIModuleBehavior
    {
        [LinkableUIAsset]
        public RectTransform ScrollingContent;

        [LinkableUIAsset]
        public Image OldImageShow;

        [LinkableUIAsset]
        public Image NewImageShow;

        [Tooltip("Put here in order content that will be showned and scrolled through")]
        public List<GameObject> ContentPrefabs;

        [Tooltip("Put here all images that will be shown as background in order")]
        public List<Sprite> RotatingImages;

        [Tooltip("How much pixels to scroll vertically per second")]
        public float ScrollSpeed = 100.0f;

        public float SpeedMultiplier = 1.0f;

        public float DelayScrollSeconds = 1.0f;

        public float RotateImageAfterSeconds = 5.0f;

        public float ImageOverlapSeconds = 0.5f;

        public bool ScrollPaused;

        private float _remainingDelay;

        private float _rotatingImageDelay;

        private int _imageIndex;

        private float _totalScroll = 0;

        public event Action OnScrollFinished;

        public void Start()
        {
            // Each child is deactivated and detached before Destroy, because Destroy takes effect
            // only later in the frame. Detaching drops childCount at once, so the loop ends.
            while (ScrollingContent.childCount > 0)
            {
                Transform child = ScrollingContent.GetChild(0);
                child.gameObject.SetActive(false);
                child.SetParent(null);
                Destroy(child.gameObject);
            }

            foreach (GameObject contentPrefab in ContentPrefabs)
            {
                Instantiate(contentPrefab, ScrollingContent);
            }
        }

        public void Restart()
        {
            ScrollPaused = false;
            _remainingDelay = DelayScrollSeconds;
            _rotatingImageDelay = RotateImageAfterSeconds;
            _imageIndex = 0;
            OldImageShow.sprite = NewImageShow.sprite = RotatingImages.FirstOrDefault();
            NewImageShow.canvasRenderer.SetAlpha(1.0f);
            // The scroll starts at minus this module's own height, so content begins just below
            // the view. For example, a 600-high module starts at -600.
            _totalScroll = -GetComponent<RectTransform>().rect.height;
            Shader.SetGlobalFloat("_CreditsScrollAmount", _totalScroll);
        }

        private Sprite GetNextRotatingImage()
        {
            if (RotatingImages.Count == 0)
                return null;

            // The index wraps to 0 at the end of the list. With 3 sprites, index 2 moves to 0.
            ++_imageIndex;
            if (_imageIndex >= RotatingImages.Count)
                _imageIndex = 0;

            return RotatingImages[_imageIndex];
        }

        public void Update()
        {
            if (ScrollPaused)
                return;

            if (_remainingDelay > 0.0f)
            {
                _remainingDelay -= Time.deltaTime;
                return;
            }

            // Scrolling finishes once the scroll passes the full content height. ScrollPaused then
            // stays true, so OnScrollFinished fires once until Restart clears it.
            if (_totalScroll > ScrollingContent.rect.height)
            {
                ScrollPaused = true;
                OnScrollFinished?.Invoke();
                return;
            }

            if (RotatingImages.Count > 0)
                UpdateImageRotation();

            float distance = ScrollSpeed * SpeedMultiplier * Time.deltaTime;
            // A zero speed, multiplier or frame time skips the shader update.
            if (Mathf.Abs(distance) < float.Epsilon)
                return;

            _totalScroll += distance;
            Shader.SetGlobalFloat("_CreditsScrollAmount", _totalScroll);
        }

        private void UpdateImageRotation()
        {
            // The swap happens on the first frame after the countdown reaches zero or below.
            if (_rotatingImageDelay > 0.0f)
            {
                _rotatingImageDelay -= Time.deltaTime;
                return;
            }

            _rotatingImageDelay = RotateImageAfterSeconds;
            OldImageShow.sprite = NewImageShow.sprite;
            NewImageShow.sprite = GetNextRotatingImage();
            // OldImageShow keeps the previous sprite while the new one fades from alpha 0 to 1
            // over ImageOverlapSeconds. The fade ignores the time scale.
            NewImageShow.canvasRenderer.SetAlpha(0.0f);
            NewImageShow.CrossFadeAlpha(1.0f, ImageOverlapSeconds, true);
        }
    }
}
