/*
 * Shows a loading curtain once the current level's view is ready, and hides it on request.
 * ShowCurtain starts a per-frame routine on the game's timing system. That routine polls until a
 * level is Playing and its home, geoscape or tactical view reports it is initialized, then
 * activates the curtain and switches that view to its system UI state. HideCurtain stops the
 * routine if it is still pending, fires CloseCurtain and deactivates the curtain.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Levels;
using Base.View;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Home.View;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace Base.UI.InGameLoadingScreen;

public class InGameLoadingCurtain : MonoBehaviour
{
	public Action CloseCurtain;

	public GameObject CurtainObject;

	/// <summary>
	/// Handle of the polling routine; it is null once the routine has finished or been stopped, so
	/// HideCurtain can tell whether there is anything to stop.
	/// </summary>
	private IUpdateable _waitForView;

	public void ShowCurtain()
	{
		_waitForView = GameUtl.Game().GetComponent<Core.Game>().Timing.Start(WaitForView());
	}

	public void HideCurtain()
	{
		if (_waitForView != null)
		{
			_waitForView.Stop();
			_waitForView = null;
		}
		CloseCurtain?.Invoke();
		CurtainObject.gameObject.SetActive(value: false);
	}

	private void Show()
	{
		CurtainObject.gameObject.SetActive(value: true);
	}

	private IEnumerator<NextUpdate> WaitForView()
	{
		bool viewReadyForCurtain = false;
		Level _eLevel = null;
		while (!viewReadyForCurtain)
		{
			yield return NextUpdate.NextFrame;
			_eLevel = GameUtl.CurrentLevel();
			if (_eLevel != null && _eLevel.CurrentState == Level.State.Playing)
			{
				if (_eLevel.GetComponent<MenuLevelController>() != null)
				{
					viewReadyForCurtain = PushIngameLoadingCurtainState(_eLevel.GetComponent<HomeScreenView>());
				}
				else if (_eLevel.GetComponent<GeoLevelController>() != null)
				{
					viewReadyForCurtain = PushIngameLoadingCurtainState(_eLevel.GetComponent<GeoscapeView>());
				}
				else if (_eLevel.GetComponent<TacticalLevelController>() != null)
				{
					viewReadyForCurtain = PushIngameLoadingCurtainState(_eLevel.GetComponent<TacticalView>());
				}
			}
		}
		_waitForView = null;
		yield return NextUpdate.Never;
	}

	private bool PushIngameLoadingCurtainState(GameView view)
	{
		if (!view.ViewInitialized)
		{
			return false;
		}
		Show();
		view.SwitchToSystemUIState();
		return true;
	}
}
