/*
 * Holds an actor's action sets and resolves an action to its set through a dictionary built on the
 * first lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Entities.Animations
{
	[CreateAssetMenu(fileName = "AnimActionComponentDef", menuName = "Defs/Entities/Animations/AnimActionComponent")]
	public class AnimActionsComponentDef : ObjectDef
	{
		public List<AnimActionAnimSetDef> AnimActionSets;

		private Dictionary<AnimActionDef, AnimActionAnimSetDef> _action2Set;

		public AnimActionAnimSetDef GetAnimSet(AnimActionDef animDef)
		{
			if (_action2Set == null)
			{
				// Built once and cached, so later edits to AnimActionSets are not seen;
				// ToDictionary throws if two sets name the same action.
				_action2Set = AnimActionSets.ToDictionary((AnimActionAnimSetDef s) => s.AnimAction);
			}
			return _action2Set[animDef];
		}
	}
}
