/*
 * Lists of spawned objects and audio clips for one breakable effect setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
	[Serializable]
	public class BreakableFxSettings
	{
		public List<GameObject> SpawnObjects = new List<GameObject>();

		public List<AudioClip> AudioEffects = new List<AudioClip>();
	}
}
