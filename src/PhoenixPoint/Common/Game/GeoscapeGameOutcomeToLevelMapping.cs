/*
 * Serializable pair linking a geoscape game outcome to a level scene.
 */
using System;
using Base.Levels;
using PhoenixPoint.Common.Levels.Params;

namespace PhoenixPoint.Common.Game
{
	[Serializable]
	public struct GeoscapeGameOutcomeToLevelMapping
	{
		public GeoscapeGameOutcome Outcome;
		public LevelSceneDef Level;
	}
}
