/*
 * A value type that gathers a reward's diplomacy changes, one entry per party and target pair,
 * plus resources. Add sums into an existing entry and Set overwrites it; both create the list the
 * first time they run. AddSecondaryDiplomacy takes each change from one faction toward another and
 * asks that faction's diplomacy for knock-on attitude changes, which it then adds toward the same
 * target.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Missions;

public struct MissionRewardDescription
{
	public List<RewardDiplomacyChange> DiplomacyChange;

	public ResourcePack Resources;

	public void AddDiplomacyChange(IDiplomaticParty party, IDiplomaticParty target, int value)
	{
		if (DiplomacyChange == null)
		{
			DiplomacyChange = new List<RewardDiplomacyChange>();
		}
		// Example: Add(A,V,-5) followed by Add(A,V,-3) leaves one entry for A and V with value -8,
		// because the entry found is updated in place.
		RewardDiplomacyChange rewardDiplomacyChange = DiplomacyChange.FirstOrDefault((RewardDiplomacyChange d) => d.Party == party && d.Target == target);
		if (rewardDiplomacyChange == null)
		{
			rewardDiplomacyChange = new RewardDiplomacyChange(party, target, 0);
			DiplomacyChange.Add(rewardDiplomacyChange);
		}
		rewardDiplomacyChange.Value += value;
	}

	public void SetDiplomacyChange(IDiplomaticParty party, IDiplomaticParty target, int value)
	{
		if (DiplomacyChange == null)
		{
			DiplomacyChange = new List<RewardDiplomacyChange>();
		}
		RewardDiplomacyChange rewardDiplomacyChange = DiplomacyChange.FirstOrDefault((RewardDiplomacyChange d) => d.Party == party && d.Target == target);
		if (rewardDiplomacyChange == null)
		{
			rewardDiplomacyChange = new RewardDiplomacyChange(party, target, value);
			DiplomacyChange.Add(rewardDiplomacyChange);
		}
		else
		{
			rewardDiplomacyChange.Value = value;
		}
	}

	public void AddSecondaryDiplomacy()
	{
		if (DiplomacyChange == null)
		{
			return;
		}
		// ToList takes a snapshot because ApplySecondaryDiplomcy appends to DiplomacyChange during
		// the loop, and the new secondary entries are not expanded again.
		foreach (RewardDiplomacyChange change in DiplomacyChange.ToList())
		{
			IDiplomaticParty target = change.Target;
			if (target != null && target is GeoFaction && change.Party is GeoFaction && target is GeoFaction faction)
			{
				ApplySecondaryDiplomcy(change.Value, (GeoFaction)change.Party, faction);
			}
		}
	}

	private void ApplySecondaryDiplomcy(int diplomacy, GeoFaction faction, GeoFaction towardsFaction)
	{
		var secondaryChanges = faction.Diplomacy.GenerateSecondaryFactionAttitudeChange(towardsFaction, diplomacy);
		foreach (KeyValuePair<GeoFaction, int> secondaryChange in secondaryChanges)
		{
			// Because secondary changes are added rather than set, they sum with any entry that
			// already exists for that faction toward the same target.
			AddDiplomacyChange(secondaryChange.Key, towardsFaction, secondaryChange.Value);
		}
	}
}
