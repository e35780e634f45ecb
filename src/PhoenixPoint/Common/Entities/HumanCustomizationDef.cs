/*
 * Asset holding the choice lists for human customization: voice profiles, races, faces, hair,
 * facial hair, armour patterns and a colour palette. The colour lists are read from the palette on
 * each access and not stored here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;

namespace PhoenixPoint.Common.Entities;

[CreateAssetMenu(fileName = "HumanCustomizationDef", menuName = "Defs/Entities/HumanCustomizationDef")]
[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
public class HumanCustomizationDef : BaseDef
{
	public List<VoiceProfileTagDef> VoiceProfileTags;

	[NonSerialized]
	private List<VoiceProfileTagDef> _defaultVoiceProfileTags;

	public List<RaceTagDef> RaceTags;

	public List<FaceTagDef> FaceTags;

	public List<HairTagDef> HairTags;

	public List<FacialHairTagDef> FacialHairTags;

	public List<CustomizationPatternTagDef> ArmorPatternsTags;

	public CustomizationColorPaletteDef CustomizationPaletteDef;

	/// <summary>
	/// Built on first read from VoiceProfileTags minus the entries with ExcludeDefault, then cached
	/// in a non-serialized field, so later edits to VoiceProfileTags are not seen.
	/// </summary>
	public List<VoiceProfileTagDef> DefaultVoiceProfileTags => _defaultVoiceProfileTags ?? (_defaultVoiceProfileTags = VoiceProfileTags.Where((VoiceProfileTagDef v) => !v.ExcludeDefault).ToList());

	public IEnumerable<RaceTagDef> HumanRaceTags => RaceTags.Where((RaceTagDef r) => r.IsHuman);

	/// <summary>
	/// First non-human race, or null when every race is human.
	/// </summary>
	public RaceTagDef AlienRaceTag => RaceTags.Where((RaceTagDef r) => !r.IsHuman).FirstOrDefault();

	public List<CustomizationColorTagDef> HairColorTags => CustomizationPaletteDef.GetHairColorTags();

	public List<CustomizationColorTagDef> RandomSoldiersHairColorTags => CustomizationPaletteDef.GetRandomSoldiersHairColorTags();

	public List<CustomizationColorTagDef> EyeColorTags => CustomizationPaletteDef.GetEyeColorTags();

	public List<CustomizationColorTagDef> ArmorColorTags => CustomizationPaletteDef.GetPrimaryColorTags();

	public List<CustomizationColorTagDef> ArmorSecondaryColorTags => CustomizationPaletteDef.GetSecondaryColorTags();
}
