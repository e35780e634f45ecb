/*
 * Serializable pairing of a mission type definition with the sprite the brief uses as its
 * objective art.
 */
using System;
using PhoenixPoint.Common.Levels.Missions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	[Serializable]
	public class ModalMissionObjectiveViewEntry
	{
		public TacMissionTypeDef Mission;

		public Sprite ObjectiveView;
	}
}
