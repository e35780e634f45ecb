/*
 * Set up once in Awake: it finds the color controller on the first child Text, syncs it to the
 * starting isOn and subscribes to onValueChanged. With no Text, or no controller on it, nothing is
 * subscribed.
 */
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers
{
	/// <summary>
	/// Gives the first child Text its secondary color while the toggle is off.
	/// </summary>
	public class SnapshotDropdownToggle : Toggle
	{
		private UIColorController _textColorCont;

		protected override void Awake()
		{
			base.Awake();
			Text label = GetComponentInChildren<Text>();
			if (!(label == null))
			{
				_textColorCont = label.GetComponent<UIColorController>();
				if (!(_textColorCont == null))
				{
					_textColorCont.UseSecondaryColor = !isOn;
					_textColorCont.UpdateColor();
					onValueChanged.AddListener(OnToggle);
				}
			}
		}
		private void OnToggle(bool toggle)
		{
			if (_textColorCont != null)
			{
				_textColorCont.UseSecondaryColor = !toggle;
				_textColorCont.UpdateColor();
			}
		}
	}
}
