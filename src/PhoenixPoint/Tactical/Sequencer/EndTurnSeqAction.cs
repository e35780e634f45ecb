/*
 * Asks the viewing faction to end its turn, then waits frame by frame until the current faction
 * changes or the game ends.
 */
using Base.Core;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Sequencer
{
	/// <summary>
	/// Makes player to end turn.
	/// </summary>
	public class EndTurnSeqAction : MonoBehaviour, ISequenceAction
	{
		public IEnumerator<NextUpdate> Execute(SequenceContext context)
		{
			var prevFaction = context.Level.CurrentFaction;
			context.View.ViewerFaction.RequestEndTurn();
			while (prevFaction == context.Level.CurrentFaction && !context.Level.IsGameOver)
			{
				yield return NextUpdate.NextFrame;
			}
		}
	}
}
