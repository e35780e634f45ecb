/*
 * Gates standard keyword processing on the receiver carrying the def's required game tags. Item
 * slots pass if any directly held item has the tags, items check their own tags, and tactical
 * actors check theirs. Without a match the keyword fails with a tag result code, and
 * ProcessKeywordData then aborts and restores the accumulated amount.
 */
using Base;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
	public class GameTagDamageKeywordData : DamageKeyword
	{
		public GameTagDamageKeywordDataDef GameTagDamageKeywordDataDef { get => this.Def<GameTagDamageKeywordDataDef>(); }

		protected override bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
		{
			bool hasRequiredTag = false;
			// A tracker is checked through its Prototype, so predicted hits test the same tags as
			// the real receiver.
			IDamageReceiver recvActor = _recv.IsTracker() ? ((DamageTracker)_recv).Prototype : _recv;
			ItemSlot itemSlot = recvActor as ItemSlot;
			if (itemSlot != null)
			{
				foreach (TacticalItem item in itemSlot.GetAllDirectItems(false))
				{
					if (item.OwnTags.ContainsSubset(GameTagDamageKeywordDataDef.RequiredGameTagDefs, false, null))
					{
						hasRequiredTag = true;
						break;
					}
				}
			}
			else if (recvActor is TacticalItem item && item.OwnTags.ContainsSubset(GameTagDamageKeywordDataDef.RequiredGameTagDefs, false, null))
			{
				hasRequiredTag = true;
			}
			else if (recvActor is TacticalActorBase && ((TacticalActorBase)recvActor).HasGameTags(GameTagDamageKeywordDataDef.RequiredGameTagDefs, false))
			{
				hasRequiredTag = true;
			}
			// Receivers of any other type never set the flag and always fail here.
			if (!hasRequiredTag)
			{
				this.SetResult(DamageKeywordResultCodes.TargetDoesNotHaveTag);
				return false;
			}
			return base.ProcessKeywordDataInternal(ref data);
		}
	}

	[CreateAssetMenu(fileName = "GameTagDamageKeywordDataDef", menuName = "Defs/DamageKeywords/GameTagDamageKeyword")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class GameTagDamageKeywordDataDef : DamageKeywordDef
	{
		public GameTagDef[] RequiredGameTagDefs;
	}
}
