/*
 * A deployment lock component driven by a serialized list of lock tags. Unlock removes tags, and
 * IsLocked maps the list's emptiness through the chosen LockRule. LockChanged fires only when an
 * Unlock call empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.ActorDeployment
{
	public class TacticalObjectiveLock : MonoBehaviour, ITacticalDeploymentLock
	{
		public event Action LockChanged;

		public bool IsLocked()
		{
			LockRule lock2 = this.Lock;
			if (lock2 == LockRule.LockWhenListHasEntries)
			{
				return this._objectiveLocks.Count > 0;
			}
			if (lock2 != LockRule.UnlockWhenListHasEntries)
			{
				throw new Exception("Unsupported LockRule type.");
			}
			// Under UnlockWhenListHasEntries an emptied list counts as locked, so Unlock can lock
			// a zone under this rule.
			return this._objectiveLocks.Count == 0;
		}

		public void Unlock(IEnumerable<TacticalLevelLockTagDef> unlockTags)
		{
			// Returning early on an already empty list keeps LockChanged from firing again for the
			// same emptying.
			if (this._objectiveLocks.Count == 0)
			{
				return;
			}
			foreach (TacticalLevelLockTagDef item in unlockTags)
			{
				// Tags not in the list are ignored, and Remove drops one occurrence per call, so a
				// duplicated tag must be passed twice.
				this._objectiveLocks.Remove(item);
			}
			if (this._objectiveLocks.Count == 0)
			{
				this.LockChanged?.Invoke();
			}
		}

		/// <summary>
		/// Editor-time check that logs null or repeated lock tags.
		/// </summary>
		private void OnValidate()
		{
			if (this._objectiveLocks == null)
			{
				return;
			}
			if (this._objectiveLocks.Any((TacticalLevelLockTagDef o) => o == null))
			{
				Debug.LogError(base.name + " has missing lock tags.", this);
			}
			if (this._objectiveLocks.GroupBy((TacticalLevelLockTagDef o) => o).Any((IGrouping<TacticalLevelLockTagDef, TacticalLevelLockTagDef> g) => g.Count<TacticalLevelLockTagDef>() > 1))
			{
				Debug.LogError(base.name + " has duplicating lock tags.", this);
			}
		}

		public TacticalObjectiveLock()
		{
		}

		public TacticalObjectiveLock.LockRule Lock;

		[SerializeField]
		private List<TacticalLevelLockTagDef> _objectiveLocks = new List<TacticalLevelLockTagDef>();

		public enum LockRule
		{
			LockWhenListHasEntries,
			UnlockWhenListHasEntries
		}
	}
}
