/*
 * Asset definition for structural target views, creatable from the Defs menu; it adds no fields to
 * TacticalActorViewBaseDef.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	[CreateAssetMenu(fileName = "StructuralTargetViewDef", menuName = "Defs/Entities/StructuralTargetView")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class StructuralTargetViewDef : TacticalActorViewBaseDef
	{
    }
}
