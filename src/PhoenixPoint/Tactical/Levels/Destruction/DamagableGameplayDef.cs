/*
 * Asset holding one toughness value for damageable gameplay, five by default.
 */
using Base.Defs;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
	[CreateAssetMenu(fileName = "DamagableGameplayDef", menuName = "Defs/Levels/Destruction/DamagableGameplay")]
	public class DamagableGameplayDef : BaseDef
	{
		public float Toughness = 5f;
	}
}
