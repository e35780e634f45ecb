/*
 * Unity component for the tactical UI canvas. In Awake it copies its inspector-assigned gradient,
 * control scheme and bug report button into static fields, wires the button to toggle the
 * report-issue window and shows the build version. The static methods act on whichever instance
 * woke last, so they work only after some Awake has run. SetGradientAnimation drives the
 * gradient's animator, and ShowControlScheme flips the control scheme object. ToggleUI, also the
 * toggle_ui console command, flips the canvas between visible and hidden together with the cursor
 * and the level's ground markers.
 */
using System;
using Base.Build;
using Base.Input;
using Base.Utils.GameConsole;
using Base.Utils.ReportIssueGui;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.UI
{
	[Serializable]
	public class TacticalUIOverlayController : MonoBehaviour
	{
		private void Awake()
		{
			TacticalUIOverlayController.Gradient = this.GradientObject;
			TacticalUIOverlayController.ControlScheme = this.ControlSchemeObject;
			TacticalUIOverlayController.BugReportButton = this.BugReportButtonObject;
			// The bug report button must be assigned and carry a Button component, or Awake throws
			// here.
			TacticalUIOverlayController.BugReportButton.GetComponent<Button>().onClick.AddListener(delegate()
			{
				this.OnBugReportClick();
			});
			TacticalUIOverlayController._tacticalUiCanvasGroup = base.gameObject.GetComponent<CanvasGroup>();
			this.SystemRevisionText.text = RuntimeBuildInfo.Version;
		}

		/// <summary>
		/// Throws when no gradient was set; the state is written only while the gradient is active
		/// in the hierarchy, so calls made while it is inactive are lost.
		/// </summary>
		public static void SetGradientAnimation(int animationState)
		{
			if (TacticalUIOverlayController.Gradient == null)
			{
				throw new Exception("Gradient object is not set in the TacticalUICanvas.");
			}
			Animator gradientAnimator = TacticalUIOverlayController.Gradient.GetComponent<Animator>();
			if (gradientAnimator.gameObject.activeInHierarchy)
			{
				gradientAnimator.SetInteger("GradientAnimationState", animationState);
			}
		}

		/// <summary>
		/// Each call flips the control scheme object's active state; a missing object is logged and
		/// skipped.
		/// </summary>
		public static void ShowControlScheme()
		{
			if (TacticalUIOverlayController.ControlScheme == null)
			{
				Debug.Log("Keyboard Control scheme not set. Skipping...");
				return;
			}
			GameObject controlScheme = TacticalUIOverlayController.ControlScheme;
			controlScheme.SetActive(!controlScheme.gameObject.activeSelf);
		}

		[ConsoleCommand(Command = "toggle_ui", Description = "- show/hide UI")]
		public static void ToggleUI(IConsole console = null)
		{
			// Alpha toggles between 1 and 0; any other value, such as 0.5, goes to 1.
			TacticalUIOverlayController._tacticalUiCanvasGroup.alpha = ((TacticalUIOverlayController._tacticalUiCanvasGroup.alpha == 1f) ? 0f : 1f);
			bool cursorVisible = TacticalUIOverlayController._tacticalUiCanvasGroup.alpha == 1f;
			// The shared cursor handle shows the cursor exactly when the canvas is fully visible.
			TacticalUIOverlayController._cursorHandle.CursorVisible = new bool?(cursorVisible);
			Component currentLevel = Base.Core.GameUtl.CurrentLevel();
			TacticalLevelController levelController = (currentLevel != null) ? currentLevel.GetComponent<TacticalLevelController>() : null;
			TacticalGroundMarkers groundMarkers = (levelController != null) ? levelController.GetComponent<TacticalGroundMarkers>() : null;
			// Outside a tactical level, or without TacticalGroundMarkers on its controller, only
			// the canvas and cursor change.
			if (groundMarkers == null)
			{
				return;
			}
			groundMarkers.SetEnabled(cursorVisible);
		}

		private void OnBugReportClick()
		{
			ReportIssueWindow.Get().ToggleVisibility();
		}

		public GameObject GradientObject;

		private static GameObject Gradient;

		public GameObject ControlSchemeObject;

		private static GameObject ControlScheme;

		public GameObject BugReportButtonObject;

		private static GameObject BugReportButton;

		public Text SystemRevisionText;

		private static CanvasGroup _tacticalUiCanvasGroup;

		private static readonly CursorHandle _cursorHandle = new CursorHandle(null, null, 150, true);
	}
}
