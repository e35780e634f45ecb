/*
 * Asset definition holding the Wwise events an item slot plays on cursor enter and on click.
 */
using AK.Wwise;
using Base.Defs;
using UnityEngine;
using Event = AK.Wwise.Event;

namespace PhoenixPoint.Tactical.Levels;

[CreateAssetMenu(fileName = "ItemSlotSoundDef", menuName = "Defs/Audio/ItemSlotSoundDef")]
[DontCreateDefaultDefInstance]
public class ItemSlotSoundDef : BaseDef
{
	public Event OnCursorEnter;

	public Event OnClick;
}
