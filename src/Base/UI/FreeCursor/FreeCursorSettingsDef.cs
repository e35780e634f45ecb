/*
 * Asset-defined tuning for the free cursor: a base speed, a slowdown multiplier used while
 * hovering elements with resistance, and the axis force that overcomes that resistance. Its static
 * events let resistance elements report enter and exit to any subscriber without holding a
 * reference to it.
 */
using Base.Defs;
using UnityEngine;

namespace Base.UI.FreeCursor;

[CreateAssetMenu(fileName = "FreeCursorSettingsDef", menuName = "Defs/UI/FreeCursorSettingsDef")]
public class FreeCursorSettingsDef : BaseDef
{
	public delegate void FreCursorEvent(FreeCursorResistanceElement caller);

	public int NormalSpeed = 3000;

	[Tooltip("The speed of the cursor when hovering over an element with resistance")]
	[Range(0.1f, 1f)]
	public float HoverSpeedMultiplier = 0.33f;

	[Tooltip("The cursor axis force needed to ignore the friction")]
	[Range(0.1f, 1.1f)]
	public float ResistanceThreshhold = 0.33f;

	public static event FreCursorEvent OnFreeCursorEnter;

	public static event FreCursorEvent OnFreeCursorExit;

	public static void FreeCursorEnter(FreeCursorResistanceElement caller)
	{
		FreeCursorSettingsDef.OnFreeCursorEnter?.Invoke(caller);
	}

	/// <summary>
	/// Raises OnFreeCursorExit; with no subscribers the call does nothing.
	/// </summary>
	public static void FreePointerExit(FreeCursorResistanceElement caller)
	{
		FreeCursorSettingsDef.OnFreeCursorExit?.Invoke(caller);
	}
}
