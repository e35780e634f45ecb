/*
 * Serializable pair of a sprite and a localized text binding, editable as one inspector entry.
 */
using System;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI
{
	[Serializable]
	public class DamageTypeIcons
	{
		public Sprite Icon;

		public LocalizedTextBind LocalizationKey;
	}
}
