using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
	/// <summary>
	/// The colors characters may be customized with: each color tag, the color it stands for and
	/// what it may color.
	/// </summary>
	[CreateAssetMenu(fileName = "CustomizationColorPaletteDef", menuName = "Defs/GameTags/CustomizationColorPaletteDef")]
	public class CustomizationColorPaletteDef : BaseDef
	{
		[Serializable]
		public class PaletteEntry
		{
			public CustomizationColorTagDef ColorTag;
			public Color Color = Color.white;
			public bool Hair;
			[Tooltip("Hair color that randomly generated soldiers may get.")]
			public bool RandomSoldiersHair;
			public bool Eye;
			public bool Primary;
			public bool Secondary;
		}

		public List<PaletteEntry> Entries = new List<PaletteEntry>();

		/// <summary>
		/// The color of the tag; white when the palette does not hold it.
		/// </summary>
		public Color MatchColor(CustomizationColorTagDef colorTag)
		{
			var entry = Entries.FirstOrDefault(e => e.ColorTag == colorTag);
			return entry != null ? entry.Color : Color.white;
		}

		public List<CustomizationColorTagDef> GetHairColorTags() => GetTags(e => e.Hair);

		public List<CustomizationColorTagDef> GetRandomSoldiersHairColorTags() => GetTags(e => e.RandomSoldiersHair);

		public List<CustomizationColorTagDef> GetEyeColorTags() => GetTags(e => e.Eye);

		public List<CustomizationColorTagDef> GetPrimaryColorTags() => GetTags(e => e.Primary);

		public List<CustomizationColorTagDef> GetSecondaryColorTags() => GetTags(e => e.Secondary);

		private List<CustomizationColorTagDef> GetTags(Func<PaletteEntry, bool> filter)
		{
			return Entries.Where(filter).Select(e => e.ColorTag).ToList();
		}
	}
}
