/*
 * Chooses an actor's reaction animation from a ReactionContext made by MakeContext. Match runs
 * filters in order: reaction type, body parts, reasons, a needed status, selected equipment, then
 * hand count. An empty filter accepts anything. GetReactionClip then takes the high or low clip
 * based on cover use and stance. ValidateObject reports null entries in Equipments and Reasons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(menuName = "Defs/Animations/Actor Simple Item Anim Action", fileName = "ActorSimpleSimpleItemAnimActionDef")]
	public class TacActorSimpleReactionAnimActionDef : TacActorAnimActionBaseDef
	{
		/// <summary>
		/// Carries the reacting actor, selected equipment, reason, current statuses and type name
		/// that Match reads.
		/// </summary>
		public struct ReactionContext
		{
			public TacticalActor Actor;

			public Equipment SelectedEqiupment;

			public BaseDef Reason;

			public List<Status> ActorStatuses;

			public string ReactionType;

			public override string ToString()
			{
				// The ?. on ActorStatuses prints an empty count when the list is null.
				return $"Reaction context: {ReactionType} for {SelectedEqiupment} with reason {Reason} and {ActorStatuses?.Count} statuses.";
			}
		}

		public string ReactionType;

		[Header("Filters:")]
		[Tooltip("Body part filter")]
		public AddonDef[] BodyParts;

		[Tooltip("Selected equipment filter")]
		public EquipmentDef[] Equipments;

		public BaseDef[] Reasons;

		[Tooltip("Reacting actor's status. Leave empty if no status required")]
		public StatusDef ActorStatusDef;

		/// <summary>
		/// Here only exactly -1 turns the check off; other negatives still compare against
		/// HandsToUse.
		/// </summary>
		[Tooltip("This is ignored if selected equipment filter is available. -1 value means ignore this filter.")]
		public int NumberOfHands = -1;

		[Header("Clips:")]
		[Tooltip("When character doesn't use covers, it will use the high reaction clip.")]
		[SerializeField]
		private AnimationClip _highReactionClip;

		[SerializeField]
		private AnimationClip _lowReactionClip;

		public static ReactionContext MakeContext(TacticalActor actor, Equipment equipment, BaseDef reason, List<Status> actorStatuses, string reactionType)
		{
			return new ReactionContext
			{
				Actor = actor,
				SelectedEqiupment = equipment,
				Reason = reason,
				ActorStatuses = actorStatuses,
				ReactionType = reactionType
			};
		}

		public override void ValidateObject()
		{
			base.ValidateObject();
			if (Equipments.Any((EquipmentDef item) => item == null))
			{
				Debug.LogError("AnimAction " + base.name + " has missing item.", this);
			}
			if (Reasons.Any((BaseDef item) => item == null))
			{
				Debug.LogError("AnimAction " + base.name + " has missing item.", this);
			}
		}

		public override bool Match(object context)
		{
			if (!(context is ReactionContext))
			{
				return false;
			}
			ReactionContext reactionContext = (ReactionContext)context;
			// A blank ReactionType accepts any type; otherwise the context's type must be
			// non-null, since Equals is called on it.
			if (!string.IsNullOrWhiteSpace(ReactionType) && !reactionContext.ReactionType.Equals(ReactionType))
			{
				return false;
			}
			// When BodyParts is set, one listed root addon returns true at once, and no later
			// filter is checked; no match returns false.
			if (BodyParts.Length != 0)
			{
				foreach (Addon addon in reactionContext.Actor.AddonsManager.RootAddon)
				{
					if (Array.IndexOf(BodyParts, addon.AddonDef) >= 0)
					{
						return true;
					}
				}
				return false;
			}
			if (Reasons.Length != 0 && Array.IndexOf(Reasons, reactionContext.Reason) == -1)
			{
				return false;
			}
			// The status filter needs a non-null ActorStatuses list holding a status whose BaseDef
			// is ActorStatusDef.
			if ((bool)ActorStatusDef && !reactionContext.ActorStatuses.Any((Status s) => s.BaseDef == ActorStatusDef))
			{
				return false;
			}
			Equipment selectedEqiupment = reactionContext.SelectedEqiupment;
			if (Equipments.Length != 0 && (selectedEqiupment == null || Array.IndexOf(Equipments, selectedEqiupment.EquipmentDef) == -1))
			{
				return false;
			}
			if (NumberOfHands == -1)
			{
				return true;
			}
			// With no equipment selected, only a NumberOfHands of 0 matches.
			if (selectedEqiupment == null)
			{
				return NumberOfHands == 0;
			}
			// For example, NumberOfHands 2 matches equipment whose HandsToUse is 2.
			return selectedEqiupment.HandsToUse == NumberOfHands;
		}

		public AnimationClip GetReactionClip(TacticalActor reactingActor)
		{
			// Actors that don't use covers always get the high clip.
			if (!reactingActor.TacticalPerception.UsesCovers)
			{
				return _highReactionClip;
			}
			// Under cover, any pose that isn't standing uses the low clip.
			if (!reactingActor.IdleAbility.ActivePose.IsStanding)
			{
				return _lowReactionClip;
			}
			return _highReactionClip;
		}
	}
}
