using System;
using System.Collections.Generic;
using Base.Defs;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers
{
	/// <summary>
	/// The keyboard and mouse bindings listed in the options, tactical first, then geoscape.
	/// </summary>
	[CreateAssetMenu(fileName = "KeyboardMouseControlSchemeKeysDef", menuName = "Defs/UI/KeyboardMouseControlSchemeKeysDef")]
	public class KeyboardMouseControlSchemeKeysDef : BaseDef
	{
		[Serializable]
		public class KeyBinding
		{
			public LocalizedTextBind Action;
			public LocalizedTextBind Key;
		}

		public List<KeyBinding> TacticalBindings = new List<KeyBinding>();
		public List<KeyBinding> GeoscapeBindings = new List<KeyBinding>();
	}
}
