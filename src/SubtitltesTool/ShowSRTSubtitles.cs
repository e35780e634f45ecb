/*
 * Each frame while the player runs, shows the first line of the first current subtitle through
 * LocalizedTextBind, or clears the text once the previous part has ended. A null result from the
 * player leaves the text unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using Base.UI;
using System.Text;

namespace SubtitltesTool
{
    public class ShowSRTSubtitles : MonoBehaviour
    {
        [SerializeField]
        public Text text;
        [SerializeField]
        public SRTSubtitlePlayer subtitlePlayer;

        /// <summary>
        /// Id of the last part shown; a value of -1 also triggers clearing.
        /// </summary>
        int lastId;

        StringBuilder stringBuilder = new StringBuilder();

        private void OnEnable()
        {
            SetText("");
        }

        void Update()
        {
            if (!subtitlePlayer.IsPlaying)
                return;

            SubtitlePart[] parts = subtitlePlayer.GetCurrentSubtitles();
            if (parts == null)
                return;
            // Only the first part's first line is shown, trimmed; other lines are ignored.
            if (parts.Length != 0)
            {
                lastId = parts[0].Id;
                SetText(parts[0].Lines[0].Trim());
                return;
            }
            // On an empty result the old text stays until the previous part's end time has passed.
            if (lastId == -1 || subtitlePlayer.IsPreviousFinished())
            {
                SetText("");
                return;
            }
        }

        /// <summary>
        /// Non-empty text is localized with a null argument; null or empty clears the Text
        /// directly.
        /// </summary>
        public void SetText(string subContent)
        {
            if (string.IsNullOrEmpty(subContent))
            {
                text.text = "";
                return;
            }
            LocalizedTextBind localizedText = new LocalizedTextBind(subContent);
            text.text = localizedText.Localize(null);
        }
    }
}
