/*
 * Asset def, creatable from the Defs/UI menu, holding shared tactical UI data: an end-turn prompt,
 * damage icons, and target crosshair, hit-chance and health bar prefabs.
 */
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Levels.Missions;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI
{
	[CreateAssetMenu(fileName = "UICommonDef", menuName = "Defs/UI/UICommonDef")]
	public class UICommonDef : BaseDef
	{
		public LocalizedTextBind ShouldEndTurnPrompt;

		public DamageTypeIcons[] DamageIcons;

		public GameObject TargetCrosshairPrefab;

		public GameObject TargetChanceToHitTextPrefab;

		public GameObject TargetBodypartHealthbarPrefab;
	}
}
