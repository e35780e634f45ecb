/*
 * Fills one log row with the entry's message and its event date as month/day/year.
 */
using Base.UI;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
    public class GeoscapeLogEntryController : MonoBehaviour
    {
        [LinkableUIAsset]
        public Text Text;
        [LinkableUIAsset]
        public Text DateText;

		public void SetEntry(GeoscapeLogEntry logEntry)
        {
            // Gives GenerateMessage an empty array instead of null. This changes the entry object
            // itself, not a copy.
            if (logEntry.Parameters == null)
            {
                logEntry.Parameters = new LocalizedTextBind[0];
            }
            Text.text = logEntry.GenerateMessage();
            DateText.text = logEntry.EventDate.DateTime.ToString("MM/dd/yyyy");
        }
    }
}
