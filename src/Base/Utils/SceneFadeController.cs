using System.Collections.Generic;
using Base.Core;
using UnityEngine;

namespace Base.Utils
{
    /// <summary>
    /// The curtain between levels: a canvas group faded in to hide the scene and out to show it,
    /// with a loading screen that can be shown on it.
    /// </summary>
    public class SceneFadeController : MonoBehaviour
    {
        public CanvasGroup Curtain;
        public GameObject LoadingScreen;
        public float FadeDuration = 0.5f;

        /// <summary>
        /// 1 while the curtain hides the scene, 0 while the scene shows.
        /// </summary>
        public float CurtainAlpha { get; private set; }

        public void SetLoadingScreenVisible(bool visible)
        {
            if (LoadingScreen != null)
            {
                LoadingScreen.SetActive(visible);
            }
        }

        public void DropCurtainInstant()
        {
            SetAlpha(1f);
        }

        public IEnumerator<NextUpdate> DropCurtain()
        {
            return FadeTo(1f);
        }

        public IEnumerator<NextUpdate> LiftCurtain()
        {
            return FadeTo(0f);
        }

        private IEnumerator<NextUpdate> FadeTo(float target)
        {
            float start = CurtainAlpha;
            float elapsed = 0f;
            while (FadeDuration > 0f && elapsed < FadeDuration)
            {
                SetAlpha(Mathf.Lerp(start, target, elapsed / FadeDuration));
                yield return NextUpdate.NextFrame;
                elapsed += Time.unscaledDeltaTime;
            }
            SetAlpha(target);
        }

        private void SetAlpha(float alpha)
        {
            CurtainAlpha = alpha;
            if (Curtain != null)
            {
                Curtain.alpha = alpha;
                Curtain.blocksRaycasts = alpha > 0f;
            }
        }
    }
}
