/*
 * Draws the selected actor's action point bar and a preview of what a planned move or action would
 * spend, through one of two IActionBar implementations. BaseActionBarImpl sizes fixed rectangles
 * inside the module in proportion to the actor's move-and-act and dash ranges.
 * ActionPointsActionBarImpl instead drives a UIActionPoints widget and a screen tracker that can
 * follow the target tile. The ActionBar property picks the implementation on every call, and the
 * module's public methods only forward to it. Init runs from Awake, and SetActionBar must come
 * before predictions, since both store the sizes and actor that later calls read.
 */
using System;
using Base.Cameras;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewModules
{
	public class UIModuleActionBar : UIModuleBehavior
	{
		[Serializable]
		public class BaseActionBarImpl : IActionBar
		{
			[Header("Linkable objects")]
			public RectTransform MoveAndShootSpendable;

			public RectTransform DashSpendable;

			public RectTransform SpendPrediction;

			public Text NoApLeft;

			/// <summary>
			/// Size of the module's own RectTransform, captured in Init. The full bar width and
			/// every zone height come from it.
			/// </summary>
			private Vector2 _rectSize;

			private float _maxAP;

			private float _maxMoveAndActAP;

			private float _dashAP;

			/// <summary>
			/// Remaining AP as a percent of max AP once a prediction is set; before that it holds
			/// the rounded dash range.
			/// </summary>
			private int _apLeft;

			public void Init(UIModuleActionBar actionBar)
			{
				_rectSize = actionBar.GetComponent<RectTransform>().sizeDelta;
			}

			public void SetActionBar(TacticalActor actor)
			{
				_maxAP = actor.MaxActionPoints;
				_maxMoveAndActAP = actor.MaxMoveAndActRange;
				// Each zone's width is its share of max AP. For example, max AP 4, move-and-act
				// range 2, move range 4 and a module 200 wide give two zones of 100 each.
				SetActionZoneBar(_maxMoveAndActAP, _maxAP, MoveAndShootSpendable);
				_dashAP = actor.MaxMoveRange - _maxMoveAndActAP;
				SetActionZoneBar(_dashAP, _maxAP, DashSpendable);
				SpendPrediction.sizeDelta = Vector2.zero;
				_apLeft = Mathf.RoundToInt(_dashAP);
				// The no-AP label appears when both zones have zero width or when both ranges
				// round to zero.
				if ((Base.Utils.Maths.Utl.Equals(MoveAndShootSpendable.sizeDelta.x, Vector2.zero.x) && Base.Utils.Maths.Utl.Equals(DashSpendable.sizeDelta.x, Vector2.zero.x)) || (Mathf.Round(_dashAP) == 0f && Mathf.Round(_maxMoveAndActAP) == 0f))
				{
					NoApLeft.gameObject.SetActive(value: true);
				}
				else
				{
					NoApLeft.gameObject.SetActive(value: false);
				}
			}

			public void SetPredictions(float spendableActionPoints, MoveAbilityTargetData moveAbilityTargetData = null)
			{
				// Spent share of the combined range, clamped to 0..1. With move-and-act 2, dash 2,
				// max AP 4 and 1 AP spendable, the fraction is 0.25, rangePercent is 100 and
				// _apLeft becomes 75.
				float spendFraction = Mathf.Clamp01(spendableActionPoints / (_maxMoveAndActAP + _dashAP));
				float barWidth = MoveAndShootSpendable.sizeDelta.x + DashSpendable.sizeDelta.x;
				SpendPrediction.sizeDelta = new Vector2(barWidth * spendFraction, _rectSize.y);
				float rangePercent = (_maxMoveAndActAP + _dashAP) / _maxAP * 100f;
				_apLeft = Mathf.RoundToInt(rangePercent - rangePercent * spendFraction);
			}

			public void SetMaxPrediction()
			{
				float x = MoveAndShootSpendable.sizeDelta.x + DashSpendable.sizeDelta.x;
				SpendPrediction.sizeDelta = new Vector2(x, _rectSize.y);
			}

			/// <summary>
			/// Has no effect for this bar.
			/// </summary>
			public void UpdateActionPointsBarPosition(SelectionInfo selectionInfo, Vector3? forcedScreenPosition = null)
			{
			}

			public void ResetPrediction()
			{
				// Skips the resize when SpendPrediction is unassigned or destroyed, following
				// Unity's overloaded equality.
				if (!(SpendPrediction == null))
				{
					SpendPrediction.sizeDelta = Vector2.zero;
				}
			}

			public int GetApLeft(bool getMaxAp)
			{
				if (getMaxAp)
				{
					// Whole combined range as a percent of max AP; with the numbers above this
					// returns 100.
					return Mathf.RoundToInt((_maxMoveAndActAP + _dashAP) / _maxAP * 100f);
				}
				return _apLeft;
			}

			private void SetActionZoneBar(float value, float maxValue, RectTransform actionBar)
			{
				float fillFraction = value / maxValue;
				actionBar.sizeDelta = new Vector2(_rectSize.x * fillFraction, _rectSize.y);
			}
		}

		[Serializable]
		public class ActionPointsActionBarImpl : IActionBar
		{
			public UIActionPoints UIActionPoints;

			public UIObjectTracker ObjectTracker;

			public bool BindMovePredictionToTile = true;

			public Vector3 TileOffset;

			private TacticalActor _actor;

			private float _apRatio;

			private bool _trackerRegistered;

			/// <summary>
			/// The tracker's child UIActionPoints shows predictions, separate from the
			/// UIActionPoints field, which shows the current points.
			/// </summary>
			private UIActionPoints ActionPointsOfTracker => ObjectTracker.GetComponentInChildren<UIActionPoints>();

			public void Init(UIModuleActionBar actionBar)
			{
				_trackerRegistered = false;
			}

			public void SetActionBar(TacticalActor actor)
			{
				// Adds ObjectTracker to the map's tracker controller unless _trackerRegistered is
				// set; Init clears that flag.
				if (!_trackerRegistered)
				{
					actor.BaseMap.GetComponent<UIObjectTrackersController>().AddTracker(ObjectTracker);
				}
				UIActionPoints.SetActionPoints(actor, -1f);
				// Stored for GetApLeft, which reports this ratio regardless of later predictions.
				_apRatio = actor.CharacterStats.ActionPoints.Ratio;
				_actor = actor;
			}

			public void SetPredictions(float spendableActionPoints, MoveAbilityTargetData moveAbilityTargetData = null)
			{
				// Without target data, or without an actor from SetActionBar, there is nothing to
				// predict, so the tracker visuals are cleared.
				if (moveAbilityTargetData == null || _actor == null)
				{
					ActionPointsOfTracker.ClearVisuals();
					return;
				}
				// Predicted remaining AP as a fraction of max. For example, move range 4, 1 AP
				// spendable and max AP 4 give 0.75.
				float predicted = (_actor.MaxMoveRange - spendableActionPoints) / _actor.MaxActionPoints;
				ActionPointsOfTracker.SetActionPoints(_actor, predicted);
				if (BindMovePredictionToTile)
				{
					ObjectTracker.WorldPosition = moveAbilityTargetData.Position;
					CameraManager cameraManager = _actor.TacticalLevel.View.CameraManager;
					if (cameraManager.CurrentBehavior is PlanarScrollCamera planarScrollCamera)
					{
						// The camera's forward and right vectors are flattened onto the horizontal
						// plane and normalised. TileOffset.x and .z therefore move the tracker
						// across and along the view on the ground, whatever the camera's pitch,
						// while .y stays world up.
						Vector3 flatForward = planarScrollCamera.VirtualCamera.State.FinalOrientation * Vector3.forward;
						Vector3 flatRight = planarScrollCamera.VirtualCamera.State.FinalOrientation * Vector3.right;
						flatForward -= Vector3.Dot(flatForward, Vector3.up) * Vector3.up;
						flatRight -= Vector3.Dot(flatRight, Vector3.up) * Vector3.up;
						flatForward.Normalize();
						flatRight.Normalize();
						ObjectTracker.WorldPosition += TileOffset.x * flatRight + TileOffset.y * Vector3.up + TileOffset.z * flatForward;
					}
					ObjectTracker.UpdateScreenPosition(cameraManager.Camera);
				}
			}

			public void SetMaxPrediction()
			{
			}

			public void UpdateActionPointsBarPosition(SelectionInfo selectionInfo, Vector3? forcedScreenPosition = null)
			{
				// A forced screen position takes precedence over everything else. When the tracker
				// is bound to the tile, SetPredictions has already placed it, so nothing more is
				// done.
				if (forcedScreenPosition.HasValue)
				{
					ObjectTracker.ScreenPosition = forcedScreenPosition.Value;
					return;
				}
				if (BindMovePredictionToTile)
				{
					return;
				}
				// A NaN action grid position clears the visuals instead of placing the tracker.
				if (Base.Utils.Maths.Utl.IsNaN(selectionInfo.ActionGridPos))
				{
					ActionPointsOfTracker.ClearVisuals();
					return;
				}
				// The raw mouse position is used only when no actor has been set; otherwise the
				// camera behaviour's cursor position is used.
				Vector3 screenPosition = Input.mousePosition;
				if (_actor != null)
				{
					screenPosition = _actor.TacticalLevel.View.CameraManager.CurrentBehavior.CursorScreenPos;
				}
				ObjectTracker.ScreenPosition = screenPosition;
			}

			public void ResetPrediction()
			{
				ActionPointsOfTracker.ClearVisuals();
			}

			public int GetApLeft(bool getMaxAp)
			{
				// getMaxAp is ignored. The result is the ratio stored by SetActionBar as a
				// percent, so a ratio of 0.5 gives 50.
				return Mathf.RoundToInt(_apRatio * 100f);
			}
		}

		public interface IActionBar
		{
			void Init(UIModuleActionBar actionBar);

			void SetActionBar(TacticalActor actor);

			void SetPredictions(float spendableActionPoints, MoveAbilityTargetData moveAbilityTargetData = null);

			void SetMaxPrediction();

			void UpdateActionPointsBarPosition(SelectionInfo selectionInfo, Vector3? forcedScreenPosition = null);

			void ResetPrediction();

			int GetApLeft(bool getMaxAp);
		}

		public BaseActionBarImpl BaseActionBar;

		public ActionPointsActionBarImpl ActionPointsBar;

		public IActionBar ActionBar
		{
			get
			{
				// Checked on every access: when UIActionPoints is assigned, the widget bar is
				// used; otherwise the base bar is used. Awake initialises only the one selected at
				// that moment.
				if (ActionPointsBar.UIActionPoints != null)
				{
					return ActionPointsBar;
				}
				return BaseActionBar;
			}
		}

		private void Awake()
		{
			ActionBar.Init(this);
		}

		public void SetActionBar(TacticalActor actor)
		{
			ActionBar.SetActionBar(actor);
		}

		public void SetPredictions(float spendableActionPoints, MoveAbilityTargetData moveAbilityTargetData = null)
		{
			ActionBar.SetPredictions(spendableActionPoints, moveAbilityTargetData);
		}

		public void SetMaxPrediction()
		{
			ActionBar.SetMaxPrediction();
		}

		public void ResetPrediction()
		{
			ActionBar.ResetPrediction();
		}

		public int GetApLeft(bool getMaxAp)
		{
			return ActionBar.GetApLeft(getMaxAp);
		}

		public void UpdateScreenPosition(SelectionInfo selectionInfo, Vector3? forcedScreenPosition = null)
		{
			ActionBar.UpdateActionPointsBarPosition(selectionInfo, forcedScreenPosition);
		}
	}
}
