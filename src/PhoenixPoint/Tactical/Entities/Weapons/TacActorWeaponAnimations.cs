/*
 * Serializable pair of animation clips for fire start and shoot pose.
 */
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons {
   [Serializable()]
   public struct TacActorWeaponAnimations {
      
      public AnimationClip FireStart;
      
      public AnimationClip ShootPose;
   }
}
