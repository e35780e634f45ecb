/*
 * Serializable bundle, keyed by an alien base type definition, of an icon, localized brief,
 * victory and defeat headings and texts, and background sprite sets; ModalCommonResources keeps an
 * array of these.
 */
using System;
using Base.UI;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	[Serializable]
	public class AlienBaseTypeInfoBinding
	{
		public GeoAlienBaseTypeDef AlienBaseType;

		public Sprite Icon;

		public LocalizedTextBind BriefHeadingText;

		public LocalizedTextBind BriefObjectivesText;

		public LocalizedTextBind VictoryHeadingText;

		public LocalizedTextBind VictoryDescriptionText;

		public LocalizedTextBind DefeatHeadingText;

		public LocalizedTextBind DefeatDescriptionText;

		public Sprite[] BriefBackgroundImages;

		public Sprite[] VictoryBackgroundImages;

		public Sprite[] DefeatBackgroundImages;
	}
}
