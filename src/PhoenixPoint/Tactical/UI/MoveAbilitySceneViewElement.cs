/*
 * Draws a tactical actor's movement-range outlines, its path line and its hover marker. When
 * drawing starts, UpdateMoveAreas splits the move ability's valid targets into action zones, turns
 * each zone's tiles into merged outline polygons and keeps them as hidden ground markers in
 * _selectedMoveMarkers. UpdateValidMovesVisibility then shows and styles those outlines according
 * to the zone under the cursor. On hover, GetMoveTarget turns the cursor position into move target
 * data, which decides between the valid and invalid hover marker setups, cover and climb markers,
 * and shot arcs. Every helper reads the Context stored by DrawTargetMarkers or DrawHoverMarker, so
 * one of those must run before the helpers are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI
{
	public class MoveAbilitySceneViewElement : SceneViewElement
	{
		public MoveAbilitySceneViewDef MoveAbilitySceneViewDef
		{
			get
			{
				return (MoveAbilitySceneViewDef)Def;
			}
		}

		public int ActionZonesCount
		{
			get
			{
				return MoveAbilitySceneViewDef.ActionZonesCount;
			}
		}

		public MoveAbility GetActorMoveAbility
		{
			get
			{
				return Ability as MoveAbility;
			}
		}

		/// <summary>
		/// True only when the ability is a MoveAbility, is enabled and has valid targets; most
		/// drawing steps return early when this is false.
		/// </summary>
		private bool HasValidMoves
		{
			get
			{
				return GetActorMoveAbility != null && GetActorMoveAbility.IsEnabled(null) && GetActorMoveAbility.HasValidTargets;
			}
		}

		/// <summary>
		/// Builds a new list from GetTargetsData on every read, so the loops below query the
		/// ability again each time. Returns null when the ability is missing or disabled, a case
		/// IsValidMove checks for.
		/// </summary>
		private List<MoveAbilityTargetData> ValidMoves
		{
			get
			{
				if (GetActorMoveAbility != null && GetActorMoveAbility.IsEnabled(null))
				{
					return GetActorMoveAbility.GetTargetsData(null).ToList<MoveAbilityTargetData>();
				}
				return null;
			}
		}

		public TacticalActor SelectedCharacter
		{
			get
			{
				return Ability.TacticalActor;
			}
		}

		protected TacticalViewContext Context { get; private set; }

		/// <summary>
		/// Stores the context, rebuilds every zone outline, then passes drawAll true so the
		/// outlines appear even when nothing is hovered.
		/// </summary>
		public override bool DrawTargetMarkers(TacticalViewContext context)
		{
			Context = context;
			UpdateMoveAreas();
			UpdateValidMovesVisibility(true);
			return true;
		}

		/// <summary>
		/// The passed endpoints are not used; the path is drawn from the hovered move target
		/// instead.
		/// </summary>
		protected override void DrawLineToCursor(TacticalViewContext context, Vector3 to, Vector3 from, TacticalAbilityTarget target)
		{
			UpdatePathMarker();
		}

		public override bool DrawHoverMarker(TacticalViewContext context, Vector3 to, Vector3 from, TacticalAbilityTarget target)
		{
			Context = context;
			// The base call runs first so that HoverMarker exists before its visual object is
			// checked.
			base.DrawHoverMarker(context, to, from, target);
			if (SelectedCharacter == null || HoverMarker == null || HoverMarker.VisualObject == null)
			{
				return false;
			}
			MoveAbilityTargetData moveTarget = GetMoveTarget();
			// A target counts as valid only if its position lies within 0.2 units of a listed
			// valid move; target data for unreachable tiles goes to the invalid setup.
			if (moveTarget != null && IsValidMove(moveTarget.Position))
			{
				bool isInRange = moveTarget.IsActorInActionRange(SelectedCharacter);
				SetupValidHoverMarker(isInRange, context);
			}
			else
			{
				SetupInvalidHoverMarker(to, moveTarget, context);
			}
			IsTileSelected(false);
			// Passing false restyles the outlines around the hovered zone rather than forcing
			// every zone on.
			UpdateValidMovesVisibility(false);
			return true;
		}

		public override void StopDrawing()
		{
			base.StopDrawing();
			Context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.Selection);
			Context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.HoverSelection);
		}

		/// <summary>
		/// Outlines are hidden rather than destroyed so that StartDrawing can show them again. If
		/// any outline has lost its visual object, the whole cached list is dropped and the method
		/// returns at once, which also skips clearing the hover selection group.
		/// </summary>
		public override void PauseDrawing(TacticalViewContext context)
		{
			IsDrawing = false;
			if (_selectedMoveMarkers != null)
			{
				foreach (MoveAbilitySceneViewElement.MoveGroundMarker moveGroundMarker in _selectedMoveMarkers)
				{
					if (moveGroundMarker.OutlineMarker.VisualObject == null)
					{
						_selectedMoveMarkers = null;
						return;
					}
					moveGroundMarker.OutlineMarker.SetVisualObjectActive(false);
				}
			}
			Context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.HoverSelection);
		}

		/// <summary>
		/// DrawTargetMarkers replaces _selectedMoveMarkers whenever valid moves exist. Any cached
		/// outline whose visual object is gone is added back to the Selection group before it is
		/// shown.
		/// </summary>
		public override void StartDrawing(TacticalViewContext context)
		{
			base.StartDrawing(context);
			DrawTargetMarkers(context);
			if (_selectedMoveMarkers != null)
			{
				foreach (MoveAbilitySceneViewElement.MoveGroundMarker moveGroundMarker in _selectedMoveMarkers)
				{
					if (moveGroundMarker.OutlineMarker.VisualObject == null)
					{
						Context.View.Markers.AddGroundMarker(GroundMarkerGroup.Selection, moveGroundMarker.OutlineMarker, false);
					}
					moveGroundMarker.OutlineMarker.SetVisualObjectActive(true);
				}
			}
		}

		/// <summary>
		/// Sets the "IsTileSelected" animator flag and needs HoverMarker and its visual object to
		/// be non-null.
		/// </summary>
		public void IsTileSelected(bool isSelected)
		{
			HoverMarker.VisualObject.GetComponent<Animator>().SetBool("IsTileSelected", isSelected);
		}

		protected override bool IsValid()
		{
			return true;
		}

		/// <summary>
		/// Zone numbers of 1 or less get MoveActionPoint1, 2 and 3 get their own types, and 4 or
		/// more share MoveActionPoint4. With five zones, for example, zones 4 and 5 look the same.
		/// </summary>
		private GroundMarkerType GetActionZoneGroundMarkerType(int actionZoneNumber)
		{
			if (actionZoneNumber <= 1)
			{
				return GroundMarkerType.MoveActionPoint1;
			}
			if (actionZoneNumber == 2)
			{
				return GroundMarkerType.MoveActionPoint2;
			}
			if (actionZoneNumber == 3)
			{
				return GroundMarkerType.MoveActionPoint3;
			}
			return GroundMarkerType.MoveActionPoint4;
		}

		/// <summary>
		/// Each zone i from 1 to ActionZonesCount gets the valid positions inside it, tested with a
		/// division of 1/ActionZonesCount (0.25 with four zones). When the def enables it, two more
		/// outlines with zone number -1 are built afterwards.
		/// </summary>
		private void UpdateMoveAreas()
		{
			if (!HasValidMoves)
			{
				return;
			}
			Context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.Selection);
			_selectedMoveMarkers = new List<MoveAbilitySceneViewElement.MoveGroundMarker>();
			List<Vector3> moves = null;
			float maxActionPoints = SelectedCharacter.MaxActionPoints;
			float maxMoveRange = SelectedCharacter.MaxMoveRange;
			float actionZoneDivision = 1f / ActionZonesCount;
			for (int i = 1; i <= ActionZonesCount; i++)
			{
				moves = ValidMoves.Where(delegate(MoveAbilityTargetData move)
				{
					return move.IsPositionInActionZoneRange(maxMoveRange, maxActionPoints, i, actionZoneDivision);
				}).Select((MoveAbilityTargetData move) => move.Position).ToList<Vector3>();
				// A zone's action-range flag comes from its last collected position alone, which
				// is looked up again in ValidMoves with a 1e-5 tolerance.
				bool isInActionRange = moves.Count > 0 && ValidMoves.First((MoveAbilityTargetData move) => Utl.Equals(move.Position, moves[moves.Count - 1], 1E-05f)).IsActorInActionRange(SelectedCharacter);
				GroundMarkerType actionZoneGroundMarkerType = GetActionZoneGroundMarkerType(i);
				UpdateMoveArea(actionZoneGroundMarkerType, moves, i, isInActionRange);
			}
			if (MoveAbilitySceneViewDef.DrawActionMovementOnHoveringActor)
			{
				GroundMarkerType groundMarkerType = GroundMarkerType.MoveAndShootArea;
				// The move-and-shoot outline, covering positions in action range, is built only
				// when the actor can use an equipment ability while the no-valid-targets state is
				// ignored.
				if (SelectedCharacter.CanUseEquipmentAbility(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
				{
					moves = (from move in ValidMoves
					where move.IsActorInActionRange(SelectedCharacter)
					select move.Position).ToList<Vector3>();
					UpdateMoveArea(groundMarkerType, moves, -1, true);
				}
				groundMarkerType = GroundMarkerType.MoveArea;
				moves = (from move in ValidMoves
				select move.Position).ToList<Vector3>();
				UpdateMoveArea(groundMarkerType, moves, -1, false);
			}
		}

		/// <summary>
		/// Returns without drawing when the list is empty. It appends the actor's own position to
		/// the caller's list, so the outline includes the starting tile. A nav normal is sampled
		/// for each tile, GetAreasFromTiles groups the tiles into outlines, and MergeAreas joins
		/// them, insetting by CaveIn.
		/// </summary>
		private void UpdateMoveArea(GroundMarkerType areaType, List<Vector3> moves, int actionZoneNumber, bool inActionRange)
		{
			if (moves.Count == 0)
			{
				return;
			}
			moves.Add(SelectedCharacter.Pos);
			List<List<Vector3>> areas = new List<List<Vector3>>();
			Vector3[] normals = new Vector3[moves.Count];
			for (int i = 0; i < moves.Count; i++)
			{
				Vector3 normalAt = Context.Map.GetNavNormalAt(moves[i], SelectedCharacter.TacticalNav.NavAreas);
				normals[i] = normalAt;
			}
			TiledAreaOutline.GetAreasFromTiles(moves.ToArray(), normals, areas);
			TiledAreaOutline.MergeAreas(areas, CaveIn, true);
			using (List<List<Vector3>>.Enumerator enumerator = areas.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<Vector3> points = enumerator.Current;
					if (points.Count > 0)
					{
						AddArea(areaType, points, actionZoneNumber, inActionRange);
					}
				}
			}
		}

		/// <summary>
		/// The marker is created at a placeholder position of -1000 on every axis. It is added to
		/// the Selection group, so it has a visual object whose LineTesselator is then rebuilt as a
		/// line through the points. The line is raised by GroundMarkerVerticalOffset and left
		/// hidden until UpdateValidMovesVisibility shows it.
		/// </summary>
		private void AddArea(GroundMarkerType areaType, List<Vector3> points, int actionZoneNumber, bool inActionRange)
		{
			GroundMarker groundMarker = new GroundMarker(areaType, Vector3.one * -1000f, 0f);
			Context.View.Markers.AddGroundMarker(GroundMarkerGroup.Selection, groundMarker, false);
			LineTesselator outline = groundMarker.VisualObject.GetComponent<LineTesselator>();
			Vector3 a = points.First<Vector3>() - points.Last<Vector3>();
			TacticalView.CreatePathLine(outline, points, null, 0.1f, false);
			outline.transform.position += Vector3.up * Context.View.GroundMarkerVerticalOffset;
			groundMarker.SetVisualObjectActive(false);
			_selectedMoveMarkers.Add(new MoveAbilitySceneViewElement.MoveGroundMarker
			{
				OutlineMarker = groundMarker,
				ActionZoneNumber = actionZoneNumber,
				InActionRange = inActionRange
			});
		}

		/// <summary>
		/// _YRange is the camera target height plus FloorHeight plus 0.1 and is passed to each
		/// outline's shader. hoveredZone stays 0 when nothing is hovered.
		/// </summary>
		private void UpdateValidMovesVisibility(bool drawAll = false)
		{
			if (!HasValidMoves)
			{
				return;
			}
			MoveAbilityTargetData moveTarget = GetMoveTarget();
			float y = Context.CameraDirector.Manager.FinalTarget.y;
			float yRange = y + TacticalView.FloorHeight + 0.1f;
			// With no hovered target, only a drawAll request gets past this point.
			if (moveTarget == null && !drawAll)
			{
				return;
			}
			if (DrawAllAlways)
			{
				drawAll = true;
			}
			int hoveredZone = 0;
			if (moveTarget != null)
			{
				hoveredZone = moveTarget.GetActorActionZoneNumber(SelectedCharacter, ActionZonesCount);
				if (hoveredZone > ActionZonesCount)
				{
					// Targets beyond the last zone are clamped to ActionZonesCount + 1. With four
					// zones that gives 5, so of the numbered zones only zone 4 matches hoveredZone
					// - 1.
					hoveredZone = ActionZonesCount + 1;
					if (DrawAllWhenOutsideOfMoveRange)
					{
						drawAll = true;
					}
				}
				// Hovering the actor's own zone 0 shows every zone unless the extra -1 outlines
				// exist.
				if (hoveredZone == 0 && !MoveAbilitySceneViewDef.DrawActionMovementOnHoveringActor)
				{
					drawAll = true;
				}
			}
			foreach (MoveAbilitySceneViewElement.MoveGroundMarker moveGroundMarker in _selectedMoveMarkers)
			{
				if (!(moveGroundMarker.OutlineMarker.VisualObject == null))
				{
					Material material = moveGroundMarker.OutlineMarker.VisualObject.GetComponent<MeshRenderer>().material;
					material.SetFloat("_YRange", yRange);
					// drawAll shows everything only when the -1 outlines are not built. Otherwise
					// a zone shows only if it is the hovered zone or the one inside it. Hovering
					// zone 3 shows zones 3 and 2, and hovering zone 0 shows the -1 outlines.
					bool zoneShown = drawAll && !MoveAbilitySceneViewDef.DrawActionMovementOnHoveringActor;
					if (!zoneShown)
					{
						zoneShown = (moveGroundMarker.ActionZoneNumber == hoveredZone || moveGroundMarker.ActionZoneNumber == hoveredZone - 1);
					}
					moveGroundMarker.OutlineMarker.SetVisualObjectActive(zoneShown);
					if (zoneShown)
					{
						// Edges are drawn solid for the hovered zone, the outermost zone and the
						// -1 outlines; all others use the texture.
						bool solidEdges = moveGroundMarker.ActionZoneNumber == hoveredZone || moveGroundMarker.ActionZoneNumber == ActionZonesCount || moveGroundMarker.ActionZoneNumber == -1;
						material.SetFloat("_UseTint", (float)((UseZoneTint && moveGroundMarker.InActionRange) ? 1 : 0));
						material.SetFloat("_UseTexture", (float)(solidEdges ? 0 : 1));
						material.SetFloat("_ActionMovement", (float)(moveGroundMarker.InActionRange ? 0 : 1));
					}
				}
			}
		}

		/// <summary>
		/// Runs only when the selected weapon's default shoot ability targets actors. Its target
		/// data is cloned and forced to InSight before targets are listed from the hover position.
		/// </summary>
		private void UpdateShootsAtHoverMarker()
		{
			ShootAbility defaultShootAbility = SelectedCharacter.GetDefaultShootAbility(SelectedCharacter.Equipments.SelectedWeapon);
			if (defaultShootAbility == null || defaultShootAbility.OriginTargetData.TargetResult != TargetResult.Actor)
			{
				return;
			}
			Vector3 position = HoverMarker.VisualObject.transform.position;
			if (Utl.IsNaN(position))
			{
				return;
			}
			MoveAbilityTargetData moveTarget = GetMoveTarget();
			if (moveTarget == null)
			{
				return;
			}
			// Arcs use the cover line style when the path length is within MaxMoveAndActRange
			// (1e-5 tolerance), and the disabled style otherwise.
			bool canActAfterMove = Utl.LesserThanOrEqualTo(moveTarget.PathLength, SelectedCharacter.MaxMoveAndActRange, 1E-05f);
			TacticalTargetData tacticalTargetData = defaultShootAbility.OriginTargetData.Clone();
			tacticalTargetData.FactionVisibility = LineOfSightType.InSight;
			foreach (TacticalAbilityTarget tacticalAbilityTarget in defaultShootAbility.GetTargets(tacticalTargetData, SelectedCharacter, position))
			{
				TacticalActorBase actor = tacticalAbilityTarget.Actor;
				// Skips missing actors, actors standing exactly at the hover position and actors
				// not revealed to the viewer.
				if (!(actor == null) && !(position == tacticalAbilityTarget.GetActorPosition()) && actor.IsRevealedToViewer)
				{
					GroundMarkerType groundMarkerType = canActAfterMove ? GroundMarkerType.TargetLineCover : GroundMarkerType.TargetLineDisabled;
					Utils.AddParableMarker(Context, groundMarkerType, position, actor.Pos, null);
				}
			}
		}

		/// <summary>
		/// Targets that are not among the valid moves get the multi-turn style; valid ones get
		/// MovePath when in action range and MovePathDisabled otherwise.
		/// </summary>
		private void UpdatePathMarker()
		{
			MoveAbilityTargetData moveTarget = GetMoveTarget();
			if (moveTarget == null)
			{
				return;
			}
			GroundMarkerType lineType = GroundMarkerType.MultiturnMovePath;
			if (IsValidMove(moveTarget.Position))
			{
				lineType = (moveTarget.IsActorInActionRange(SelectedCharacter) ? GroundMarkerType.MovePath : GroundMarkerType.MovePathDisabled);
			}
			Utils.AddPathMarker(Context, SelectedCharacter, moveTarget.Position, lineType);
		}

		/// <summary>
		/// Takes nav links inside a 4-unit box around the hover marker whose valid areas contain
		/// the "ClimbLadder" area. For each, it snaps the lower and upper ends to the actor's floor
		/// layers and adds a Climb marker at the lower end pointing to the upper end.
		/// </summary>
		private void UpdateClimbMarkers()
		{
			NavAreas ladderNavArea = Context.Map.INavMesh.GetNavAreas(new string[]
			{
				"ClimbLadder"
			});
			Global.ForEach<NavLink>(from l in Context.Map.INavMesh.GetNavLinks(new Bounds?(new Bounds(HoverMarker.VisualObject.transform.position, Vector3.one * 4f)))
			where l.GetValidAreas().Contains(ladderNavArea)
			select l, delegate(NavLink link)
			{
				Vector3 start = link.GetStart();
				Vector3 end = link.GetEnd();
				Vector3 position = Context.Map.SnapXYZ((start.y < end.y) ? start : end, SelectedCharacter.TacticalNav.FloorLayers, 0.5f);
				Vector3 upperEnd = Context.Map.SnapXYZ((start.y < end.y) ? end : start, SelectedCharacter.TacticalNav.FloorLayers, 0.5f);
				GroundMarker marker = new GroundMarker(GroundMarkerType.Climb, position, upperEnd - position);
				Context.View.Markers.AddGroundMarker(GroundMarkerGroup.HoverContext, marker, false);
			});
		}

		/// <summary>
		/// Returns null when there is no hover marker. Otherwise a valid move within 0.2 units of
		/// the marker is preferred, and the ability is asked for target data at that position if
		/// none is found or no valid moves exist.
		/// </summary>
		private MoveAbilityTargetData GetMoveTarget()
		{
			if (HoverMarker == null || HoverMarker.VisualObject == null)
			{
				return null;
			}
			if (!HasValidMoves)
			{
				return GetActorMoveAbility.GetTargetDataFor(HoverMarker.VisualObject.transform.position, true, null);
			}
			MoveAbilityTargetData moveAbilityTargetData = ValidMoves.Find((MoveAbilityTargetData move) => Utl.Equals(move.Position, HoverMarker.VisualObject.transform.position, 0.2f));
			if (moveAbilityTargetData != null)
			{
				return moveAbilityTargetData;
			}
			return GetActorMoveAbility.GetTargetDataFor(HoverMarker.VisualObject.transform.position, true, null);
		}

		/// <summary>
		/// Uses the same 0.2-unit tolerance as GetMoveTarget, so the two agree on which targets are
		/// valid.
		/// </summary>
		private bool IsValidMove(Vector3 pos)
		{
			return ValidMoves != null && ValidMoves.Find((MoveAbilityTargetData move) => Utl.Equals(move.Position, pos, 0.2f)) != null;
		}

		/// <summary>
		/// Clears the hidden, out-of-range and invalid flags. In range sets IsMoveAndShoot; out of
		/// range clears it and fires ConsumeAnimation. Cover and climb markers are drawn only when
		/// valid moves exist, and otherwise cover markers are cleaned.
		/// </summary>
		private void SetupValidHoverMarker(bool isInRange, TacticalViewContext context)
		{
			HoverMarker.VisualObject.GetComponent<Animator>().SetBool("IsHidden", false);
			HoverMarker.VisualObject.GetComponent<Animator>().SetBool("OutOfRange", false);
			HoverMarker.VisualObject.GetComponent<Animator>().SetBool("Invalid", false);
			GroundMarkerType markerType = isInRange ? GroundMarkerType.MoveAndShootArea : GroundMarkerType.MoveArea;
			if (markerType != GroundMarkerType.MoveAndShootArea)
			{
				if (markerType == GroundMarkerType.MoveArea)
				{
					HoverMarker.VisualObject.GetComponent<Animator>().SetBool("IsMoveAndShoot", false);
					HoverMarker.VisualObject.GetComponent<Animator>().SetTrigger("ConsumeAnimation");
				}
			}
			else
			{
				HoverMarker.VisualObject.GetComponent<Animator>().SetBool("IsMoveAndShoot", true);
			}
			UpdateShootsAtHoverMarker();
			if (HasValidMoves)
			{
				if (Def.DrawCoverAtHoverMarker)
				{
					UpdateCoverMarkers(context);
				}
				UpdateClimbMarkers();
				return;
			}
			if (Def.DrawCoverAtHoverMarker)
			{
				CleanCoverMarkers();
			}
		}

		/// <summary>
		/// Drops the position to the base of its floor as floor(y / FloorHeight) * FloorHeight. If
		/// FloorHeight were 2.5, y = 6.1 gives floor(2.44) = 2, so 5.0. An actor is then looked up
		/// within one floor height of that point.
		/// </summary>
		private TacticalActorBase GetActorAt(Vector3 position)
		{
			Vector3 floorPosition = position;
			float height = Vector3.Dot(floorPosition, Vector3.up);
			float floorY = Mathf.Floor(height / TacticalView.FloorHeight) * TacticalView.FloorHeight;
			floorPosition += (floorY - height) * Vector3.up;
			return Context.Map.GetTacActorBaseAt(floorPosition, TacticalView.FloorHeight);
		}

		/// <summary>
		/// A tile held by an actor hides the marker; otherwise the marker shows as out of range. It
		/// is also marked invalid only when there is no move data at all.
		/// </summary>
		private void SetupInvalidHoverMarker(Vector3 invalidPosition, MoveAbilityTargetData moveData, TacticalViewContext context)
		{
			bool occupiedByActor = GetActorAt(invalidPosition) != null;
			if (moveData == null)
			{
				HoverMarker.VisualObject.GetComponent<Animator>().SetBool("IsHidden", occupiedByActor);
				HoverMarker.VisualObject.GetComponent<Animator>().SetBool("OutOfRange", !occupiedByActor);
				HoverMarker.VisualObject.GetComponent<Animator>().SetBool("Invalid", !occupiedByActor);
			}
			else
			{
				HoverMarker.VisualObject.GetComponent<Animator>().SetBool("IsHidden", occupiedByActor);
				HoverMarker.VisualObject.GetComponent<Animator>().SetBool("OutOfRange", !occupiedByActor);
				HoverMarker.VisualObject.GetComponent<Animator>().SetBool("Invalid", false);
				if (Def.DrawCoverAtHoverMarker && Def.DrawCoverAtHoverMarker)
				{
					UpdateCoverMarkers(context);
				}
			}
			if (Def.DrawCoverAtHoverMarker)
			{
				CleanCoverMarkers();
			}
		}

		/// <summary>
		/// These static settings are shared by every instance and can be changed from the game
		/// console; CaveIn is the inset passed to MergeAreas.
		/// </summary>
		[ConsoleVariable(Alias = "zone_outline_use_tint", Description = "Use custom colour tint for zones movement zones.")]
		public static bool UseZoneTint = false;

		[ConsoleVariable(Alias = "zone_outline_cavein", Description = "How much the zone outline caves in the zone itself.")]
		public static float CaveIn = 0.1f;

		[ConsoleVariable(Alias = "zone_outline_draw_all_when_outside", Description = "Draw all zones when outside of the movement range.")]
		public static bool DrawAllWhenOutsideOfMoveRange = false;

		[ConsoleVariable(Alias = "zone_outline_draw_all_always", Description = "Draw all zone all the time.")]
		public static bool DrawAllAlways = false;

		/// <summary>
		/// Outline markers built by UpdateMoveAreas; null until the first build, and set back to
		/// null by PauseDrawing when a visual object has been lost.
		/// </summary>
		private List<MoveAbilitySceneViewElement.MoveGroundMarker> _selectedMoveMarkers;

		/// <summary>
		/// ActionZoneNumber runs from 1 to ActionZonesCount for zone outlines and is -1 for the
		/// whole move area and the move-and-shoot area.
		/// </summary>
		private struct MoveGroundMarker
		{
			public GroundMarker OutlineMarker;

			public int ActionZoneNumber;

			public bool InActionRange;
		}
	}
}
