/*
 * Holds the data for a tactical ability: targeting, views, skill tags, usage limits, costs,
 * animation, and requirements on actors, equipment and traits. OnEnable replaces the null trait
 * and tag arrays with empty ones, and ValidateObject checks the action point cost range. GetValue
 * answers any key with an empty string unless a subclass overrides it.
 */
using System;
using System.Linq;
using Base;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[SerializeType(InheritCustomCreateFrom = typeof(AbilityDef))]
	public class TacticalAbilityDef : AbilityDef, IInterpolatableObject
	{
		[Header("Tactical Ability")]
		[Tooltip("Info about character progression. This is needed and used only for Geoscape")]
		public AbilityCharacterProgressionDef CharacterProgressionData;

		public TacticalTargetingDataDef TargetingDataDef;

		public TacticalAbilityViewElementDef ViewElementDef;

		public SceneViewElementDef SceneViewElementDef;

		public SkillTagDef[] SkillTags;

		public bool TrackWithCamera;

		public bool IgnoreForEndOfCharTurn;

		[Tooltip("Will be show on the abilities bar. Requires to be activated manually.")]
		public bool Active = true;

		public bool AvailableToAI = true;

		public bool AvailableToHumanPlayer = true;

		public KnownState ShownModeToTrack = KnownState.Revealed;

		public bool SnapToFloorHeight = true;

		[Tooltip("If false, the equipment will be selected if it wasn't, right before execution. If true, do nothing (Example: JetJump, ReturnFire) + ability icon is dedicated.")]
		public bool UsableOnNonSelectedEquipment;

		public bool UsableOnNonProficientEquipment = true;

		public bool UsableOnEquipmentWithInsufficientCharges;

		public bool UsableOnDisabledActor;

		[Tooltip("<= 0 means no limit")]
		public int UsesPerTurn = 1;

		public bool EndsTurn;

		/// <summary>
		/// The Range attribute and ValidateObject share the bounds -1 to 1; a value outside them is
		/// only logged, not corrected.
		/// </summary>
		[Tooltip("< 0 means get from equipment")]
		[Range(-1f, 1f)]
		public float ActionPointCost;

		public float WillPointCost;

		/// <summary>
		/// FormerlySerializedAs lets serialized data stored under the name ApplyTraits load into
		/// this field.
		/// </summary>
		[FormerlySerializedAs("ApplyTraits")]
		public bool ApplyTraitsOnActivate = true;

		[Tooltip("If < 0 then don't play any animations")]
		public int AnimType = 1;

		[Header("Ability Requirements")]
		public TacticalAbilityDef[] AbilitiesRequired;

		public GameTagDef[] ActorTags;

		public GameTagDef[] EquipmentTags;

		public string[] TraitsRequired;

		public string[] TraitsToApply;

		public TacticalEventDef EventOnActivate;

		public int ContributionPointsOnUse;

		[Tooltip("This does NOT consume, only requires to be usable.")]
		public int RequiredCharges = 1;

		/// <summary>
		/// The default is an empty string rather than null.
		/// </summary>
		[Tooltip("Overrides equipment for abilities that require this actor trait with this ability's equipment.")]
		public string OverrideEquipmentTrait = "";

		public StatusDef[] DisablingStatuses;

		/// <summary>
		/// Only TraitsToApply, TraitsRequired, ActorTags and EquipmentTags get this treatment, so
		/// code reading them sees an empty array instead of null. AbilitiesRequired, SkillTags and
		/// DisablingStatuses may still be null.
		/// </summary>
		protected void OnEnable()
		{
			base.OnEnable();
			if (TraitsToApply == null)
			{
				TraitsToApply = new string[0];
			}
			if (TraitsRequired == null)
			{
				TraitsRequired = new string[0];
			}
			if (ActorTags == null)
			{
				ActorTags = new GameTagDef[0];
			}
			if (EquipmentTags == null)
			{
				EquipmentTags = new GameTagDef[0];
			}
		}

		public override void ValidateObject()
		{
			base.ValidateObject();
			if (ActionPointCost < -1f || 1f < ActionPointCost)
			{
				Debug.LogError("ActionPoints for " + base.name + " has invalid value.", this);
			}
		}

		/// <summary>
		/// The base version ignores the key, so subclasses must override it to expose any real
		/// value.
		/// </summary>
		public virtual object GetValue(string key)
		{
			return string.Empty;
		}
	}
}
