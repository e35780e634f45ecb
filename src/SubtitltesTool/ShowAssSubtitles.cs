/*
 * Puts the player's ASS events on screen. Start sets the canvas scaler's reference resolution to
 * the script's PlayResX and PlayResY, so the script's coordinates map onto the canvas. While
 * playback runs, each newly current event gets a pooled text view and a coroutine. The coroutine
 * redraws the event every frame and returns the view to the pool once the playhead leaves the
 * event's time range.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SubtitltesTool
{
    public class ShowAssSubtitles : MonoBehaviour
    {
        [SerializeField]
        GameObject textPrefab;
        [SerializeField]
        AssSubtitlePlayer subtitlePlayer;
        [SerializeField]
        FontsContainer fontsContainer;
        ObjectPool<GameObject> pool = new ObjectPool<GameObject>();
        HashSet<SubtitlePart> shown = new HashSet<SubtitlePart>();
        private void Start()
        {
            GetComponent<CanvasScaler>().referenceResolution = subtitlePlayer.GetResolution();
        }
        /// <summary>
        /// Each event that starts gets a view from the pool for as long as it lasts; an event is shown once a
        /// playback.
        /// </summary>
        private void Update()
        {
            if (!subtitlePlayer.IsPlaying)
            {
                shown.Clear();
                return;
            }
            // A null list from the player counts as no current events.
            foreach (SubtitlePart part in subtitlePlayer.GetCurrentSubtitles() ?? new SubtitlePart[0])
            {
                if (shown.Add(part))
                {
                    AssSubtitlePartView view = pool.GetGameObject(textPrefab, transform).GetComponent<AssSubtitlePartView>();
                    view.Init((AssParser) subtitlePlayer.Parser, (AssSubtitlePart) part, fontsContainer);
                    StartCoroutine(ShowSubtitle(view, (AssSubtitlePart) part));
                }
            }
        }

        public IEnumerator ShowSubtitle(AssSubtitlePartView subtitlePartView, AssSubtitlePart subtitlePart)
        {
            // The range is tested before each draw, so a view whose event has already ended goes
            // back to the pool without being drawn.
            while (subtitlePart.StartTime <= subtitlePlayer.CurrentTime && subtitlePart.EndTime >= subtitlePlayer.CurrentTime)
            {
                subtitlePlayer.ExecuteCommands(subtitlePartView, subtitlePart, subtitlePlayer.CurrentTime - subtitlePart.StartTime);
                yield return new WaitForEndOfFrame();
            }
            pool.PutGameObject(subtitlePartView.gameObject);
        }
    }
}
