/*
 * Draws the ground markers that show an ability's targets, reachable positions, hover cursor and
 * nearby cover in the tactical view. An instance is bound to a def through Init and to an ability
 * through SetAbility. Each draw path checks IsValid, hands markers to the view's marker groups and
 * tilts them with Utils.TiltForTerrain. IsDrawing records whether something was drawn. HoverMarker
 * is kept between hover calls and rebuilt only when the wanted marker type changes. PauseDrawing
 * and StartDrawing hide and show the kept markers, while StopDrawing drops them.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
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
	public class SceneViewElement : Defineable
	{
		/// <summary>
		/// Set by SetAbility; it must be set before any draw call, since IsValid and the draw
		/// methods dereference it.
		/// </summary>
		public TacticalAbility Ability;

		/// <summary>
		/// Def casts BaseDef, so def has to be a SceneViewElementDef (or null) for Def to be read
		/// without an invalid cast.
		/// </summary>
		public virtual void Init(BaseDef def, DefRepository repo)
		{
			BaseDef = def;
		}

		public void SetAbility(TacticalAbility ability)
		{
			Ability = ability;
			IsDrawing = false;
		}

		public BaseDef BaseDef { get; set; }

		public SceneViewElementDef Def
		{
			get
			{
				return (SceneViewElementDef)BaseDef;
			}
		}

		public bool IsDrawing { get; protected set; }

		public GroundMarker HoverMarker { get; protected set; }

		public GroundMarker LineToTarget { get; protected set; }

		/// <summary>
		/// Adds one TargetPositionMarker per ability target, at the target's working position, to
		/// the Selection group. Returns false without drawing when invalid or when the def has no
		/// target marker type; otherwise it returns true and sets IsDrawing, even when the ability
		/// has no targets.
		/// </summary>
		public virtual bool DrawTargetMarkers(TacticalViewContext context)
		{
			if (!IsValid())
			{
				return false;
			}
			if (Def.TargetPositionMarker == GroundMarkerType.None)
			{
				return false;
			}
			foreach (TacticalAbilityTarget tacticalAbilityTarget in Ability.GetTargets())
			{
				GroundMarker groundMarker = new GroundMarker(Def.TargetPositionMarker, tacticalAbilityTarget.GetWorkingPosition(), 0f);
				// Areas is set before tilting because TiltForTerrain samples nav heights with the
				// marker's own areas.
				groundMarker.Areas = Ability.TacticalActor.TacticalNav.NavAreas;
				context.View.Markers.AddGroundMarker(GroundMarkerGroup.Selection, groundMarker, true);
				Utils.TiltForTerrain(context, groundMarker, Ability.TacticalActor.TacticalNav.FloorLayers);
			}
			IsDrawing = true;
			return true;
		}

		/// <summary>
		/// Collection goes through Ability.SceneViewElement rather than this instance. The Action
		/// group is replaced only when collection succeeded. markedPositions starts empty on every
		/// call, so duplicates are only suppressed within one call.
		/// </summary>
		public virtual bool DrawPositionMarkers(TacticalViewContext context, IEnumerable<MoveAbilityTargetData> validMoves)
		{
			HashSet<Vector3> markedPositions = new HashSet<Vector3>(Vector3EqualityComparer.Default);
			List<GroundMarker> markers = new List<GroundMarker>();
			bool hasMarkers = Ability.SceneViewElement.GetPositionMarkers(validMoves, markers, markedPositions);
			if (hasMarkers)
			{
				context.View.Markers.SetGroundMarkers(GroundMarkerGroup.Action, markers);
				IsDrawing = true;
			}
			foreach (GroundMarker marker in markers)
			{
				Utils.TiltForTerrain(context, marker, Ability.TacticalActor.TacticalNav.FloorLayers);
			}
			return hasMarkers;
		}

		/// <summary>
		/// Hook for subclasses to pick the hover marker per target; the base ignores the target and
		/// uses the def's HoverMarker.
		/// </summary>
		protected virtual GroundMarkerType GetHoverMarkerType(TacticalAbilityTarget target)
		{
			return Def.HoverMarker;
		}

		/// <summary>
		/// Returns false, drawing nothing, when invalid or when to is NaN. Otherwise it returns
		/// true, even if the chosen type is None; in that case the HoverSelection group is only
		/// cleared and the line is still drawn.
		/// </summary>
		public virtual bool DrawHoverMarker(TacticalViewContext context, Vector3 to, Vector3 from, TacticalAbilityTarget target)
		{
			if (!IsValid())
			{
				return false;
			}
			if (to.IsNaN())
			{
				return false;
			}
			GroundMarkerType hoverMarkerType = GetHoverMarkerType(target);
			if (hoverMarkerType != GroundMarkerType.None)
			{
				// A marker is built when there is none yet (for example after StopDrawing) or its
				// type differs from the wanted one; otherwise the existing one is reused.
				if (((HoverMarker != null) ? new GroundMarkerType?(HoverMarker.Type) : null) != hoverMarkerType)
				{
					HoverMarker = new GroundMarker(hoverMarkerType, to, 0f);
					HoverMarker.Areas = Ability.TacticalActor.TacticalNav.NavAreas;
				}
				context.View.Markers.SetGroundMarkers(GroundMarkerGroup.HoverSelection, HoverMarker);
				// The position is set on every call because a reused marker still sits where it
				// was last drawn; tilting follows so it samples terrain at the new spot.
				HoverMarker.VisualObject.transform.position = to;
				Utils.TiltForTerrain(context, HoverMarker, Ability.TacticalActor.TacticalNav.FloorLayers);
				if (Def.DrawCoverAtHoverMarker)
				{
					UpdateCoverMarkers(context);
				}
			}
			else
			{
				context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.HoverSelection);
			}
			// The line is added to HoverSelection after that group's hover marker has been set
			// above.
			DrawLineToCursor(context, to, from, target);
			IsDrawing = true;
			return true;
		}

		/// <summary>
		/// Appends to the caller's list and records every used position in markedPositions, so no
		/// position gets two markers. For each move, every target found at the move position gets a
		/// target marker at its working position. A movement marker is also placed at the move
		/// position when that target's actor is not the ability's own actor. For example, two moves
		/// whose targets share a working position yield one target marker. Returns false only for
		/// null moves or an invalid element. A def without a movement marker returns true with
		/// nothing added, so no target markers are produced either.
		/// </summary>
		public virtual bool GetPositionMarkers(IEnumerable<MoveAbilityTargetData> validMoves, List<GroundMarker> markers, HashSet<Vector3> markedPositions)
		{
			if (validMoves == null || !IsValid())
			{
				return false;
			}
			if (Def.MovementPositionMarker == GroundMarkerType.None)
			{
				return true;
			}
			foreach (MoveAbilityTargetData moveAbilityTargetData in validMoves)
			{
				IEnumerable<TacticalAbilityTarget> targetsAt = Ability.GetTargetsAt(moveAbilityTargetData.Position);
				foreach (TacticalAbilityTarget tacticalAbilityTarget in targetsAt)
				{
					if (Def.TargetPositionMarker != GroundMarkerType.None && !markedPositions.Contains(tacticalAbilityTarget.GetWorkingPosition()))
					{
						GroundMarker targetMarker = new GroundMarker(Def.TargetPositionMarker, tacticalAbilityTarget.GetWorkingPosition(), 0f);
						targetMarker.Areas = Ability.TacticalActor.TacticalNav.NavAreas;
						markers.Add(targetMarker);
						markedPositions.Add(tacticalAbilityTarget.GetWorkingPosition());
					}
					if (Def.MovementPositionMarker != GroundMarkerType.None && tacticalAbilityTarget.Actor != Ability.TacticalActor && !markedPositions.Contains(moveAbilityTargetData.Position))
					{
						GroundMarker movementMarker = new GroundMarker(Def.MovementPositionMarker, moveAbilityTargetData.Position, 0f);
						movementMarker.Areas = Ability.TacticalActor.TacticalNav.NavAreas;
						markers.Add(movementMarker);
						markedPositions.Add(moveAbilityTargetData.Position);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Drops the references without touching their visuals or the view's groups; the next
		/// DrawHoverMarker therefore builds a fresh hover marker.
		/// </summary>
		public virtual void StopDrawing()
		{
			HoverMarker = null;
			LineToTarget = null;
			IsDrawing = false;
		}

		/// <summary>
		/// Hides the kept hover marker and line without dropping them, so StartDrawing can show the
		/// same objects again.
		/// </summary>
		public virtual void PauseDrawing(TacticalViewContext context)
		{
			IsDrawing = false;
			if (HoverMarker != null && HoverMarker.VisualObject != null)
			{
				HoverMarker.SetVisualObjectActive(false);
			}
			if (LineToTarget != null && LineToTarget.VisualObject != null)
			{
				LineToTarget.SetVisualObjectActive(false);
			}
		}

		public virtual void StartDrawing(TacticalViewContext context)
		{
			IsDrawing = true;
			if (HoverMarker != null && HoverMarker.VisualObject != null)
			{
				HoverMarker.SetVisualObjectActive(true);
			}
			if (LineToTarget != null && LineToTarget.VisualObject != null)
			{
				LineToTarget.SetVisualObjectActive(true);
			}
		}

		/// <summary>
		/// Puts the hover animator in its valid state by clearing all four flags and firing
		/// ConsumeAnimation; does nothing when there is no hover marker or its visual has no
		/// Animator.
		/// </summary>
		public void SetupValidHoverMarker()
		{
			if (!(((HoverMarker != null) ? HoverMarker.VisualObject.GetComponent<Animator>() : null) == null))
			{
				Animator hoverAnimator = HoverMarker.VisualObject.GetComponent<Animator>();
				hoverAnimator.SetBool("IsHidden", false);
				hoverAnimator.SetBool("OutOfRange", false);
				hoverAnimator.SetBool("Invalid", false);
				hoverAnimator.SetBool("IsMoveAndShoot", false);
				hoverAnimator.SetTrigger("ConsumeAnimation");
			}
		}

		/// <summary>
		/// Switches the hover animator to the out-of-range look. IsHidden is set when GetTacActorAt
		/// finds an actor at invalidPosition.
		/// </summary>
		public void DrawInvalidCursor(Vector3 invalidPosition, TacticalViewContext context)
		{
			if (((HoverMarker != null) ? HoverMarker.VisualObject.GetComponent<Animator>() : null) == null)
			{
				return;
			}
			Animator hoverAnimator = HoverMarker.VisualObject.GetComponent<Animator>();
			bool occupiedByActor = context.Map.GetTacActorAt(invalidPosition, 1.2f) != null;
			hoverAnimator.SetBool("IsHidden", occupiedByActor);
			hoverAnimator.SetBool("OutOfRange", true);
			hoverAnimator.SetBool("Invalid", false);
			if (Def.DrawCoverAtHoverMarker && Def.DrawCoverAtHoverMarker)
			{
				UpdateCoverMarkers(context);
			}
			if (Def.DrawCoverAtHoverMarker)
			{
				CleanCoverMarkers();
			}
		}

		/// <summary>
		/// Resets old cover visuals first. Covers are then looked up at the marker position lowered
		/// by GroundMarkerVerticalOffset, using the selected actor's perception height. A hover
		/// marker with a visual and a selected actor are required.
		/// </summary>
		protected void UpdateCoverMarkers(TacticalViewContext context)
		{
			CleanCoverMarkers();
			Vector3 position = HoverMarker.VisualObject.transform.position - Vector3.up * context.View.GroundMarkerVerticalOffset;
			List<CoverInfo> coversAround = context.Map.GetCoversAround(position, context.View.SelectedActor.TacticalPerception.Height, true);
			Utils.AddCoverMarker(context, HoverMarker, coversAround);
		}

		/// <summary>
		/// Does nothing without a hover marker or visual; otherwise the visual is expected to carry
		/// BattleCursorCoverVisuals.
		/// </summary>
		protected void CleanCoverMarkers()
		{
			if (HoverMarker != null && HoverMarker.VisualObject != null)
			{
				HoverMarker.VisualObject.GetComponent<BattleCursorCoverVisuals>().ResetCoverVisuals();
			}
		}

		/// <summary>
		/// Empty in the base, so only subclasses draw a line to the cursor.
		/// </summary>
		protected virtual void DrawLineToCursor(TacticalViewContext context, Vector3 to, Vector3 from, TacticalAbilityTarget target = null)
		{
		}

		/// <summary>
		/// Ability.IsEnabled is asked with the no-valid-targets state ignored, so an ability
		/// lacking targets still counts as valid here.
		/// </summary>
		protected virtual bool IsValid()
		{
			return !(Def == null) && Ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter);
		}
	}
}
