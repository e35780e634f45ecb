/*
 * Asset def whose settings, such as node size, configure TacTileGraphBuilder.
 */
using Base.Levels.Nav.Tiled;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Nav
{
	[CreateAssetMenu(fileName = "TacTileGraphBuilderDef", menuName = "Defs/Levels/Nav/TacTileGraphBuilder")]
	public class TacTileGraphBuilderDef : NodeGraphBuilderDef
	{
	}
}
