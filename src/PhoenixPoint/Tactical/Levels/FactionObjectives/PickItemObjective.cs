/*
 * Runtime objective achieved when any actor of the faction carries or equips an item of a given
 * definition. The first time that happens, it applies a faction effect and keeps a reference to
 * it. From then on, the stored effect alone marks the objective achieved. OnAdded finds an effect
 * that is already on the faction, and OnRemoving takes the effect off again.
 */
using System.Collections.Generic; using System.Linq; using PhoenixPoint.Common.Entities.Items; using PhoenixPoint.Common.Levels.Missions; using PhoenixPoint.Tactical.Entities; using PhoenixPoint.Tactical.Entities.Equipments; using PhoenixPoint.Tactical.Levels.FactionEffects;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	public class PickItemObjective : FactionObjective
	{
		/// <summary>
		/// The applied effect; it doubles as the record that the item was picked. The item
		/// definition and effect def are fixed by the constructor.
		/// </summary>
		private TacticalFactionEffect _pickItemEffect;		public ItemDef ItemDef { get; private set; }		public TacticalFactionEffectDef PickItemObjectiveEffectDef { get; private set; }		public PickItemObjective(ItemDef itemDef, TacticalFactionEffectDef pickItemObjectiveEffectDef, MissionObjectiveData data) : base(data)
		{
			this.ItemDef = itemDef;
			this.PickItemObjectiveEffectDef = pickItemObjectiveEffectDef;
		}
		public override bool IsInterestedInActor(TacticalActorBase actor)
		{
			// Matches any item container on the map holding the item, not only the faction's own
			// actors.
			ItemContainer itemContainer = actor as ItemContainer;
			return !(itemContainer == null) && itemContainer.Inventory.Items.Any((Item item) => item.ItemDef == this.ItemDef);
		}
		public override void OnAdded(bool loadingGame)
		{
			// When a game is loaded, this recovers an effect applied earlier, so the objective is
			// achieved without a new search.
			this._pickItemEffect = base.Faction.GetFactionEffects((TacticalFactionEffect e) => e.TacticalFactionEffectDef == this.PickItemObjectiveEffectDef).FirstOrDefault<TacticalFactionEffect>();
		}
		public override void OnRemoving()
		{
			base.Faction.RemoveFactionEffect(this._pickItemEffect);
		}
		protected override FactionObjectiveState EvaluateObjective()
		{
			bool itemPicked = false;
			// Once the effect exists, the objective is achieved even if the item was later
			// dropped.
			if (this._pickItemEffect != null)
			{
				return FactionObjectiveState.Achieved;
			}
			foreach (TacticalActor tacticalActor in base.Faction.Actors.OfType<TacticalActor>())
			{
				// Both the inventory and the equipped items are checked; finding the item in
				// either one stops the scan.
				if (tacticalActor.Inventory.Items.Any((Item i) => i.ItemDef == this.ItemDef))
				{
					itemPicked = true;
					break;
				}
				if (tacticalActor.Equipments.Items.Any((Item i) => i.ItemDef == this.ItemDef))
				{
					itemPicked = true;
					break;
				}
			}
			if (itemPicked)
			{
				// The effect is applied only on the first evaluation that finds the item, because
				// later evaluations return early above.
				this._pickItemEffect = TacticalFactionEffect.ApplyToFaction(base.Faction.Repo, this.PickItemObjectiveEffectDef, base.Faction);
			}
			if (!itemPicked)
			{
				return FactionObjectiveState.InProgress;
			}
			return FactionObjectiveState.Achieved;
		}
	}
}
