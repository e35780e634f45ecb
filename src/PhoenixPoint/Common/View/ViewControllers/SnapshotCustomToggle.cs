/*
 * Keeps a label or template image colored by isOn through its UIColorController, syncing it once
 * in Awake and then on every onValueChanged, and lets callers swap the template image's sprite.
 */
using System;
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers
{
	public class SnapshotCustomToggle : Toggle
	{
		public Action Click;

		private UIColorController _colorCont;

		private Image _toggleImage;

		/// <summary>
		/// Colors the first child Text, or else the toggle's image, by isOn; nothing is set up
		/// without a child named "Template".
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			Text label = GetComponentInChildren<Text>();
			Transform template = base.transform.Find("Template");
			if (template == null)
			{
				return;
			}
			_toggleImage = template.GetComponent<Image>();
			if (!(label == null) || !(_toggleImage == null))
			{
				if (label != null)
				{
					_colorCont = label.GetComponent<UIColorController>();
				}
				else
				{
					if (!(_toggleImage != null))
					{
						return;
					}
					_colorCont = _toggleImage.GetComponent<UIColorController>();
				}
				// Syncs the color to the starting isOn at once, because the listener only reacts
				// to later changes.
				_colorCont.UseSecondaryColor = !isOn;
				_colorCont.UpdateColor();
				onValueChanged.AddListener(OnToggle);
			}
		}

		public void SetToggleImageSprite(Sprite sprite)
		{
			// Needs Awake to have found the Template child, or _toggleImage was never assigned.
			_toggleImage.sprite = sprite;
		}

		private void OnToggle(bool toggle)
		{
			if (_colorCont != null)
			{
				_colorCont.UseSecondaryColor = !toggle;
				_colorCont.UpdateColor();
			}
		}
	}
}
