/*
 * Common actor contract extending StatHolder: read-only views of class view elements, tags, level
 * progression, display name and stats, plus two status checks. Every getter carries
 * DebuggerStepThrough, so the debugger steps over it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.UI;

namespace PhoenixPoint.Common.Entities
{
	public interface ICommonActor : StatHolder
	{
		ICollection<ViewElementDef> ClassViewElementDefs { [DebuggerStepThrough] get; }

		GameTagsList GameTags { [DebuggerStepThrough] get; }

		LevelProgression LevelProgression { [DebuggerStepThrough] get; }

		string DisplayName { [DebuggerStepThrough] get; }

		CharacterStats CharacterStats { [DebuggerStepThrough] get; }

		bool HasStatus(StatusDef statusDef);

		bool HasLostHandStatus();
	}
}
