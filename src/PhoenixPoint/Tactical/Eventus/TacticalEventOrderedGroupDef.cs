/*
 * Lists tactical event defs as a group asset. On validation it logs an error when the same event
 * appears more than once.
 */
using Base.Defs;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus
{
	[CreateAssetMenu(fileName = "TacticalEventOrderedGroupDef", menuName = "Defs/Events/TacticalEventOrderedGroupDef")]
	public class TacticalEventOrderedGroupDef : BaseDef
	{
		public TacticalEventDef[] Events;

		public override void ValidateObject()
		{
			base.ValidateObject();

			if (Events.Distinct().Count() < Events.Length)
			{
				Debug.LogError("TacticalEventOrderedGroup " + name + " has duplicating events!", this);
			}
		}
	}
}
