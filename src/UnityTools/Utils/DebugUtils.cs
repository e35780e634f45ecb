/*
 * Defines a serializable preset pairing a name with an integer mask, and a def asset, creatable
 * from the asset menu, that holds a list of such presets for debug navigation preferences.
 */
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.View.ViewControllers;
using System;
using SETUtil.Common.Extend;
using System.Collections.Generic;
using UnityEngine;

namespace UnityTools.Utils
{
	[Serializable]
	public class DebugNavigationPresetPref
    {
		public string Name;
		public int Mask;
    }

	[CreateAssetMenu(fileName = "new_DebugNavigationPreferencesDef", menuName = "Defs/Tools/Debug Navigation Preferences")]
    public class DebugNavigationPreferencesDef : BaseDef
    {
		public List<DebugNavigationPresetPref> Presets;
	}
}
