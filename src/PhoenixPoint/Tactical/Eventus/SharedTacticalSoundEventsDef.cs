/*
 * Gathers in one def asset the references to tactical voice, damage and misc events, UI events and
 * a shield tag, grouped under inspector headers. It only stores these references and has no logic
 * of its own.
 */
using Base.Audio;
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus
{
	public class SharedTacticalSoundEventsDef : BaseDef
	{
		[Header("Voice events:")]
		public TacticalEventDef ActorActivated;
		public TacticalEventDef EnemySeen;
		public TacticalEventDef Fumble;
		public TacticalEventDef Panicked;
		public TacticalEventDef Unprovoked;
		public TacticalEventDef Taunt;
		public TacticalEventDef SuccessfulAttack;
		public TacticalEventDef EnemyKilled;
		public TacticalEventDef Missed;
		public TacticalEventDef Overwatching;
		public TacticalEventDef ActorSelected;
		public TacticalEventDef Dashing;
		public TacticalEventDef Bleed;
		public TacticalEventDef Facehugged;
		public TacticalEventDef ShootingEventDef;
		public TacticalEventDef ShootingWithGroundTargetingWeapon;
		/// <summary>
		/// Healing oneself and healing another actor are separate voice events, so each can be
		/// given its own asset.
		/// </summary>
		public TacticalEventDef HealSelfVoice;
		public TacticalEventDef HealOtherVoice;

		[Header("Damage events:")]
		public TacticalEventDef WeaponDisabled;
		public TacticalEventDef LimbDisabled;
		public TacticalEventDef MinorInjury;
		public TacticalEventDef SeriousInjury;
		public TacticalEventDef ShieldBuffDisabled;

		[Header("Misc events:")]
		public TacticalEventDef EnemyDetectionNotification;

		[Header("UI Events")]
		public UIEventDef OpenInventory;
		public UIEventDef CloseInventory;
		public UIEventDef AnyWindowShow;
		public UIEventDef BodyPartPopup;

		[Header("Statuses and Tags:")]
		public GameTagDef ShieldItem;
	}
}
