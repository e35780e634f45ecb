/*
 * Console commands that report on the tactical scene under the mouse cursor. Both commands get the
 * view through GetView and do nothing when it is null. "range" prints the straight-line distance
 * from the selected actor to the cursor's grid position. "info" prints details of an actor under
 * the cursor, or else the path length from the selected actor, and then collider hits and the grid
 * position.
 */
using Base.Levels;
using Base.Utils.GameConsole;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;

namespace PhoenixPoint.Tactical.Console;

public class TacConsoleInfos
{
	public static TacticalView GetView()
	{
		// The null-conditional chain yields null when there is no current level or the level has
		// no TacticalLevelController.
		return Base.Core.GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;
	}

	[ConsoleCommand(Command = "range", Description = " - shows range to cursor from currently selected actor.")]
	public static void PrintRange(IConsole console)
	{
		TacticalView view = GetView();
		if (!(view == null) && !(view.SelectedActor == null))
		{
			SelectionInfo selectionInfo = view.SelectAtCursor();
			// Vector3.Distance gives a straight line that ignores walls and pathing, printed to
			// two decimals, so 3.4567 shows as 3.46.
			console.WriteLine($"Direct range from {view.SelectedActor.name} to {selectionInfo.ActionGridPos} is {UnityEngine.Vector3.Distance(view.SelectedActor.Pos, selectionInfo.ActionGridPos):0.00}");
		}
	}

	[ConsoleCommand(Command = "info", Description = " - shows info for what is under cursor.")]
	public static void PrintCursorInfo(IConsole console)
	{
		TacticalView view = GetView();
		if (!(view == null))
		{
			TacticalActorBase tacticalActorBase = view.SelectActorAtCursor<TacticalActorBase>();
			SelectionInfo selectionInfo = view.SelectAtCursor();
			// An actor under the cursor takes priority, and then no path is measured.
			if (tacticalActorBase != null)
			{
				TacConsoleGameplay.WriteActorDetails(console, tacticalActorBase);
			}
			else if (!(view.SelectedActor == null))
			{
				// Path length is only computed when there is a selected actor to start from.
				PathRequest pathRequest = view.SelectedActor.TacticalNav.CreatePathRequest();
				pathRequest.Src = view.SelectedActor.Pos;
				pathRequest.Dst = selectionInfo.ActionGridPos;
				pathRequest.Calculate();
				// Only a complete, non-empty path is drawn and reported, so a partial or failed
				// path prints nothing.
				if (pathRequest.Status == PathStatus.Complete && pathRequest.Path.Count > 0)
				{
					Base.Utils.Dbg.UnityDebugDraw.Instance.PathRequest(pathRequest, 5f);
					console.WriteLine($"PathLength: {pathRequest.Length:0.00}");
				}
			}
			string colliderNames = view.PrintColliderNamesUnderCursor();
			if (!string.IsNullOrEmpty(colliderNames))
			{
				console.WriteLine("Hits: " + colliderNames);
			}
			// Printed whenever a view exists, even if nothing above was printed.
			console.WriteLine($"Grid Position: {selectionInfo.ActionGridPos}");
		}
	}
}
