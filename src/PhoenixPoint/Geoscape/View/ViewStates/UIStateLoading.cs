/*
 * Puts the view into the idle UI layer with input set to "None". It does nothing else while
 * loading runs.
 */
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
using PhoenixPoint.Geoscape.View.ViewModules;
using PhoenixPoint.Geoscape.View.ViewStates;
using UnityEngine;
using UnityEngine.UI;
using Base.Core;
using Base.UI.MessageBox;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
	public class UIStateLoading : GeoscapeViewState
	{
		/// <summary>
		/// Does not call base.EnterState, so only these two settings take effect on entry.
		/// </summary>
		protected override void EnterState()
		{
			base.Context.View.MainUILayer.SetActiveState("Idle");
			base.Context.View.SetInputState("None");
		}
	}
}
