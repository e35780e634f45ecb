/*
 * Sorts damage receivers by the application type they report and by their concrete type, and
 * unwraps trackers to the receiver they stand for. The accessory check unwraps first, so a
 * DamageTracker answers with its Prototype.
 */
using System;
using System.Linq;

using UnityEngine;
using Base;

using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Tactical.Entities
{
    public static class IDamageReceiverExtensions
    {
        public static bool IsActor(this IDamageReceiver recv)
        {
            return recv.GetApplicationType() == Effects.DamageApplicationType.Actor;
        }
        public static bool IsBodyPart(this IDamageReceiver recv)
        {
            return recv.GetApplicationType() == Effects.DamageApplicationType.BodyPart;
        }
        public static bool IsObject(this IDamageReceiver recv)
        {
            return recv.GetApplicationType() == Effects.DamageApplicationType.Object;
        }
        /// <summary>
        /// Covers both tracker types, while GetNonTrackerReceiver unwraps only DamageTracker; a
        /// DamageTrackerComponent passes through it unchanged.
        /// </summary>
        public static bool IsTracker(this IDamageReceiver recv)
        {
            return (recv is DamageTrackerComponent) || (recv is DamageTracker);
        }

        /// <summary>
        /// True for a plain object, or for an actor-type receiver whose actor exists but is not a
        /// TacticalActor; an actor-type receiver with no actor yields false.
        /// </summary>
        public static bool IsObjectOrTacActorBase(this IDamageReceiver recv)
        {
            return recv.IsObject() || (recv.IsActor() && recv.GetActor() != null && (!(recv.GetActor() is TacticalActor)));
        }

        public static IDamageReceiver GetNonTrackerReceiver(this IDamageReceiver recv)
        {
            if (recv is DamageTracker)
            {
                return ((DamageTracker)recv).Prototype;
            }
            else
            {
                return recv;
            }
        }

        public static bool IsAccessoryBodyPart(this IDamageReceiver recv)
        {
            IDamageReceiver target = recv.GetNonTrackerReceiver();
            // For a slot, only the first item found by GetAllDirectItems(true) decides, and an
            // empty slot yields false.
            if (target is ItemSlot slot)
            {
                var item = slot.GetAllDirectItems(true).FirstOrDefault();
                return item != null && item.BodyPartAspect.BodyPartType == BodyPartType.Accessory;
            }
            else if (target is TacticalItem bodyPart)
            {
                return bodyPart.IsBodyPart && bodyPart.BodyPartAspect.BodyPartType == BodyPartType.Accessory;
            }

            return false;
        }
    }
}
