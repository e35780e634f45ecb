/*
 * A data asset holding tuning values for dynamic difficulty: bounds on the battle outcome
 * modifier, the threat levels, turn and character counts that mark a battle invalid, how many
 * recent battles to keep, and divider and addition pairs applied to threat levels after a battle.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.DifficultySystem;

[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
[CreateAssetMenu(fileName = "DynamicDifficultySettingsDef", menuName = "Defs/Levels/Difficulty/Dynamic Difficulty Settings")]
public class DynamicDifficultySettingsDef : BaseDef
{
	public float MinBattleOutcomeModifier;

	public float MaxBattleOutcomeModifier;

	public GameThreatLevelDef[] ThreatLevels;

	public int InvalidBattleLessTurns;

	public int InvalidBattleLessCharacters;

	public int KeepLatestXBattles;

	[Header("After-battle modifiers for threat levels")]
	public float CurrentThreatLevelDivider;

	public float CurrentThreatLevelAddition;

	public float OtherThreatLevelDivider;

	public float OtherThreatLevelAddition;

	public float MinimumThreatLevelDivider;

	public float MinimumThreatLevelAddition;

	public float MinimumOtherThreatLevelDivider;

	public float MinimumOtherThreatLevelAddition;

	public override void ValidateObject()
	{
		base.ValidateObject();
		// A non-positive divider only logs an error; validation goes on and the value stays as
		// set.
		if (CurrentThreatLevelDivider <= 0f)
		{
			Debug.LogError("Current Threat Level Divider must be a positive number!");
		}
		if (MinimumThreatLevelDivider <= 0f)
		{
			Debug.LogError("Minimum Threat Level Divider must be a positive number!");
		}
	}
}
