/*
 * Unity asset that links a tactical faction to a shared PPFactionDef, forwards its name lookups to
 * it, and stores the faction's control type and caps on active actors.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Levels
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "TacticalFactionDef", menuName = "Defs/Levels/TacticalFaction")]
	public class TacticalFactionDef : BaseDef
	{
		public PPFactionDef FactionDef;

		public FactionControlType ControlType;
		[Tooltip("Limits how many actors are allowed at the same time in a tactical mission.")]
		public ActiveActorsCap[] ActorsCap;

		/// <summary>
		/// This property and the three members below it read FactionDef directly, so an asset with
		/// FactionDef unset throws a NullReferenceException here.
		/// </summary>
		public string ShortName
		{
			get { return this.FactionDef.ShortName; }
		}

		public string[] ShortNames
		{
			get { return this.FactionDef.ShortNames; }
		}

		public string GetName()
		{
			return this.FactionDef.GetName();
		}

		public bool MatchesShortName(string shortName)
		{
			return this.FactionDef.MatchesShortName(shortName);
		}

		/// <summary>
		/// Marked Serializable so Unity saves the ActorsCap array inside the asset; each entry
		/// pairs a set of deployment tags with one Cap count.
		/// </summary>
		[Serializable]
		public struct ActiveActorsCap
		{
			public ActorDeploymentTagDef[] ActorTags;
			public int Cap;
		}
	}
}
