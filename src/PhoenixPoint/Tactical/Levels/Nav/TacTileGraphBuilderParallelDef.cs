/*
 * Asset type for the tactical tile graph builder, created from the Defs/Levels/Nav menu, adding no
 * members to NodeGraphBuilderDef.
 */
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using Base.Levels.Nav.Tiled;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Nav
{
	[DontCreateDefaultDefInstance]
	[CreateAssetMenu(fileName = "TacTileGraphBuilderParallelDef", menuName = "Defs/Levels/Nav/TacTileGraphBuilderParallel")]
	public class TacTileGraphBuilderParallelDef : NodeGraphBuilderDef
	{

	}
}
