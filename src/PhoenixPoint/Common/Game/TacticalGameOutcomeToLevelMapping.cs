/*
 * Serializable pair linking a tactical game outcome to a level scene.
 */
using System;
using Base.Levels;
using PhoenixPoint.Common.Levels.Params;

namespace PhoenixPoint.Common.Game
{
	[Serializable]
	public struct TacticalGameOutcomeToLevelMapping
	{
		public TacticalGameOutcome Outcome;
		public LevelSceneDef Level;
	}
}
