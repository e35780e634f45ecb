/*
 * Fills one objective row in the UI: a description text, plus a status label that shows only for
 * finished objectives. Awake hides the label. The FactionObjective overload sets the description
 * and hides the label while the objective is in progress. Otherwise it writes a bracketed
 * localized word, sets the color warning flag, refreshes the color and shows the label.
 */
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace hoenixPoint.Tactical.View.ViewControllers
{
    public class ObjectiveElement : MonoBehaviour
    {
        [LinkableUIAsset]
        public Text Description;
        [LinkableUIAsset]
        public Text StatusText;
        [LinkableUIAsset]
        public LocalizedTextBind CompletedTextKey;
        [LinkableUIAsset]
        public LocalizedTextBind FailedTextKey;

        public void Awake()
        {
            this.StatusText.gameObject.SetActive(false);
        }

        public void SetObjective(FactionObjective objective)
        {
            this.Description.text = objective.GetDescription();
            if (objective.State == FactionObjectiveState.InProgress)
            {
                this.StatusText.gameObject.SetActive(false);
            }
            else
            {
                UIColorController statusColor = this.StatusText.GetComponent<UIColorController>();
                switch (objective.State)
                {
                    case FactionObjectiveState.Achieved:
                        // For example, a key that localizes to DONE gives "[DONE]". Achieved
                        // clears the warning flag, and failed sets it.
                        this.StatusText.text = "[" + this.CompletedTextKey.Localize(null) + "]";
                        statusColor.WarningActive = false;
                        break;
                    case FactionObjectiveState.Failed:
                        this.StatusText.text = "[" + this.FailedTextKey.Localize(null) + "]";
                        statusColor.WarningActive = true;
                        break;
                }
                statusColor.UpdateColor();
                this.StatusText.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Sets only the description; the status label keeps whatever text and visibility it
        /// already had.
        /// </summary>
        public void SetObjective(string description)
        {
            this.Description.text = description;
        }
    }
}
