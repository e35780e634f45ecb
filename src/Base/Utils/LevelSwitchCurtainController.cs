/*
 * Drives a scene fade curtain from level state changes: it drops the curtain instantly when a
 * level starts loading, fades it down when play ends and fades it up when play starts. Fades run
 * as coroutines on the parent TimeSource's Timing, and the running one is kept in
 * _currentFadingRoutine so that a new fade stops the previous one. When
 * PauseRenderingWhenCurtainDown is set, object rendering is paused once the curtain is fully down
 * and resumed before it lifts.
 */
using System;
using System.Collections.Generic;
using Base.Cameras;
using Base.Core;
using Base.Levels;
using UnityEngine;

namespace Base.Utils
{
	/// <summary>
	/// A negative order makes Unity run this component's Awake and updates before those of scripts
	/// with the default order.
	/// </summary>
	[DefaultExecutionOrder(-100)]
	public class LevelSwitchCurtainController : MonoBehaviour, ILevelStateListener
	{
		public bool PauseRenderingWhenCurtainDown = true;

		public bool IsCurtainLifted { get; private set; }
		public bool LoadingScreenVisible { get; private set; } = true;

		public void SetLoadingScreenVisible(bool visible)
		{
			LoadingScreenVisible = visible;
			_fadeController.SetLoadingScreenVisible(LoadingScreenVisible);
		}

		public event Action OnCurtainLifted;

		private void Awake()
		{
			// The true flag finds the fade controller even while it is inactive, and the next line
			// then activates it.
			_fadeController = GetComponentInChildren<SceneFadeController>(true);
			_fadeController.gameObject.SetActive(true);
			_cameraManager = GetComponentInChildren<CameraManager>();
			_timing = GetComponentInParent<TimeSource>().Timing;
			_fadeController.SetLoadingScreenVisible(LoadingScreenVisible);
		}

		public int LevelListenerPriority => 0;

		public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
		{
			if (newState == Level.State.Loading)
			{
				_fadeController.DropCurtainInstant();
				if (PauseRenderingWhenCurtainDown) _cameraManager.PauseObjectRendering = true;
			}
			else if (prevState == Level.State.Playing && newState == Level.State.Loaded)
			{
				level.WaitFor(DropCurtainCrt()); // This must be blocking
			}
			else if (prevState == Level.State.Loaded && newState == Level.State.Playing)
			{
				LiftCurtain();
			}
		}

		public void DropCurtainInstant()
		{
			IsCurtainLifted = false;
			_currentFadingRoutine?.Stop();
			_fadeController.DropCurtainInstant();
			if (PauseRenderingWhenCurtainDown) _cameraManager.PauseObjectRendering = true;
		}

		public void DropCurtain(Action action)
		{
			_timing.Start(DropCurtainCrt(action));
		}

		public void LiftCurtain()
		{
			_timing.Start(LiftCurtainCrt());
		}

		public IEnumerator<NextUpdate> DropCurtainCrt(Action action = null)
		{
			IsCurtainLifted = false;
			_currentFadingRoutine?.Stop();
			// Records this coroutine so that a later drop or lift can stop it mid-fade.
			_currentFadingRoutine = Timing.CurrentUpdateable;
			yield return NextUpdate.NextFrame;
			yield return _timing.Call(_fadeController.DropCurtain());
			if (PauseRenderingWhenCurtainDown) _cameraManager.PauseObjectRendering = true;
			action?.Invoke();
			_currentFadingRoutine = null;
		}

		public IEnumerator<NextUpdate> LiftCurtainCrt()
		{
			_currentFadingRoutine?.Stop();
			_currentFadingRoutine = Timing.CurrentUpdateable;
			if (PauseRenderingWhenCurtainDown) _cameraManager.PauseObjectRendering = false;
			yield return NextUpdate.NextFrame;
			yield return _timing.Call(_fadeController.LiftCurtain());
			_currentFadingRoutine = null;
			// Set only after the fade finishes, whereas drops clear it at once.
			IsCurtainLifted = true;
			OnCurtainLifted?.Invoke();
		}

		private SceneFadeController _fadeController;
		private CameraManager _cameraManager;
		private Timing _timing;
		private IUpdateable _currentFadingRoutine;
	}
}
