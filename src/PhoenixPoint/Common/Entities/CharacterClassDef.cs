/*
 * Class def for characters, holding a specialization, three arrays of starting items for armour,
 * ready and inventory slots, the level progression and base stat defs, and the animation actions.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Animations;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
	[CreateAssetMenu(fileName = "CharacterClassDef", menuName = "Defs/Entities/CharacterClass")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class CharacterClassDef : TacUnitClassDef
	{
		public SpecializationDef Specialization;

		public ItemDef[] InitialArmourItems;

		public ItemDef[] InitialReadyItems;

		public ItemDef[] InitialInventoryItems;

		[Header("Progression")]
		public LevelProgressionDef LevelProgressionDef;

		public BaseStatSheetDef BaseStats;

		[Header("Animations")]
		public TacActorAnimActionsDef AnimActions;
	}
}
