/*
 * Text entry that shows a string in one of two inspector-set colors: HighlightedColor when flagged
 * and NormalColor otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class SelectableGeoActorEntryElementController : MonoBehaviour
    {
		public Color NormalColor;

		public Color HighlightedColor;

		private Text _entryText;

		private void Awake()
		{
			_entryText = GetComponent<Text>();
		}

		/// <summary>
		/// Relies on Awake having cached the Text component on this object.
		/// </summary>
		public void SetText(string entryText, bool isHighlighted)
		{
			_entryText.text = entryText;
			if (isHighlighted)
			{
				_entryText.color = HighlightedColor;
			}
			else
			{
				_entryText.color = NormalColor;
			}
		}
	}
}
