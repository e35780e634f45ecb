/*
 * Shows the introduction screen with tutorial input. The module's confirm event is subscribed on
 * entry and removed on exit, so the shared module cannot call back into a state that has been
 * left. On confirm, the stack is replaced with the state for the selected actor and the geoscape
 * tutorial step is marked complete.
 */
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;
using Base.Input;
using Base.Cameras;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.View;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewStates;
using Base.Core;
using Base.UI;
using Base.UI.MessageBox;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
	public class UIStateIntroduction : GeoscapeViewState
	{
		/// <summary>
		/// Read from the view's module set on each access rather than cached.
		/// </summary>
		private UIModuleIntroduction _introductionModule
		{
			get
			{
				return base.Context.View.GeoscapeModules.IntroductionModule;
			}
		}
		
		protected override void EnterState()
		{
			this._introductionModule.OnConfirm += this.OnConfirm;
			base.Context.View.MainUILayer.SetActiveState("Introduction");
			base.Context.View.SetInputState("Tutorial");
			base.EnterState();
		}
		
		protected override void ExitState()
		{
			this._introductionModule.OnConfirm -= this.OnConfirm;
			base.ExitState();
		}
		private void OnConfirm()
		{
			// The stack is cleared first and then the tutorial step is completed, so the
			// introduction state is already gone when the step is recorded.
			GeoscapeViewState geoscapeViewState = base.Context.View.GetProperViewStateForSelectedActor(base.Context.View.SelectedActor, false);
			this.SwitchToState(geoscapeViewState, StateStackAction.ClearStackAndPush);
			base.Context.Level.Tutorial.CompleteStep(GeoscapeTutorialStepType.Geoscape);
		}
	}
}
