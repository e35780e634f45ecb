/*
 * Item definition for tactical combat. It carries the per-item gameplay settings: AP cost share,
 * throw and consume flags, what happens on disable or on the holder's death, deployment cost,
 * body-part and bashing aspects, sound switch and animations. GetAbilityDef and CheckTargets
 * search the def's Abilities for tactical ability defs. ValidateObject logs editor errors for a
 * bad aim point and for sub-addons wrongly tagged Standalone. It then passes validation on to the
 * animation def.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AK.Wwise;
using Base;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
  [SerializeType(InheritCustomCreateFrom = typeof (PhoenixPoint.Common.Entities.Items.ItemDef))]
  [CreateAssetMenu(fileName = "TacticalItemDef", menuName = "Defs/Entities/TacticalItem")]
  public class TacticalItemDef : PhoenixPoint.Common.Entities.Items.ItemDef
  {
    [Header("Tactical gameplay")]
    [Range(0.0f, 100f)]
    public int APToUsePerc = 50;
    public string[] Traits;
    public bool IsMountedToBody;
    public bool IsThrowable;
    public bool IsConsumable;
    public bool DestroyWhenUsed;
    [Tooltip("If this is considered part of an actor, when destroyed, it will destroy the body part holding it as well.")]
    public bool BreakParentOnDisable;
    public EDisableBehavior BehaviorOnDisable;
    public EDisableBehavior BehaviorOnParentDisable;
    public PhoenixPoint.Tactical.Eventus.TacticalEventDef OnDisabledEvent;
    public string AimPoint;
    public bool IsPickable = true;
    public bool DropOnActorDeath;
    [Tooltip("Force creation of a new item container when dropped instead of adding it to an existing one. (Giant body parts or equipment can be shown separately)")]
    public bool IndividualContainerWhenDropped;
    [Tooltip("Percentage that the item will be destroyed when holding actor dies")]
    [Range(0.0f, 100f)]
    public int DestroyOnActorDeathPerc;
    public int DeploymentCost;
    public BodyPartAspectDef BodyPartAspectDef;
    public BashingAspectDef BashingAspectDef;
    public global::AK.Wwise.Switch MainSwitch;
    public TacticalItemDef EvolvedVersion;
    [FormerlySerializedAs("EquipmentAnimations")]
    public TacItemAnimActionsDef TacticalItemAnimations;

    /// <summary>
    /// Returns the first ability of type T in Abilities, or null (default) when none matches.
    /// </summary>
    public T GetAbilityDef<T>() where T : TacticalAbilityDef => this.Abilities.OfType<T>().FirstOrDefault<T>();

    /// <summary>
    /// True when at least one tactical ability's targeting origin yields exactly this TargetResult;
    /// an item with no tactical abilities gives false.
    /// </summary>
    public bool CheckTargets(TargetResult targetResult) => this.Abilities.OfType<TacticalAbilityDef>().Any<TacticalAbilityDef>((Func<TacticalAbilityDef, bool>) (a => a.TargetingDataDef.Origin.TargetResult == targetResult));

    public override void ValidateObject()
    {
      base.ValidateObject();
      GameTagDef standaloneTag;
      // Aim point checks run only for items with a skin; an item without SkinData skips straight
      // to the tag check.
      if ((UnityEngine.Object) this.SkinData != (UnityEngine.Object) null)
      {
        // The else-if chain reports only the first problem: a blank name, then a missing "EXT_"
        // prefix, and only then a search of the prefabs.
        if (string.IsNullOrWhiteSpace(this.AimPoint))
        {
          UnityEngine.Debug.LogError((object) ("No aim point specified at " + this.name + "."), (UnityEngine.Object) this);
        }
        else if (!this.AimPoint.StartsWith("EXT_"))
        {
          UnityEngine.Debug.LogError((object) ("Specified aim point " + this.AimPoint + " must start with \"EXT_\" at " + this.name + "."), (UnityEngine.Object) this);
        }
        else
        {
          // Every skin variant must contain a child transform named AimPoint; each variant that
          // lacks one logs its own error.
          foreach (GameObject allVariant in this.SkinData.GetAllVariants())
          {
            if ((UnityEngine.Object) allVariant.transform.FindTransformInChildren(this.AimPoint) == (UnityEngine.Object) null)
              UnityEngine.Debug.LogError((object) ("Could not find aim point in the skin prefab " + allVariant.name + " for " + this.name + "."), (UnityEngine.Object) this);
          }
        }
      }
      standaloneTag = CommonHelpers.GetSharedGameTags().StandaloneTag;
      // Enumerating the def yields the def itself as well as its sub-addons, so the def is skipped
      // and only sub-addons are checked. The Standalone tag is allowed on main addons alone.
      foreach (AddonDef main in (IEnumerable<AddonDef>) this)
      {
        if (!((UnityEngine.Object) main == (UnityEngine.Object) this) && main.Tags.Contains(standaloneTag))
          UnityEngine.Debug.LogError((object) (this.name + " has subaddon " + main.name + " that has Standalone tag. Only main addons should have such."), (UnityEngine.Object) this);
      }
      // The animation def validates against this item def, so its errors point back to this asset.
      this.TacticalItemAnimations.ValidateObject((UnityEngine.Object) this);
    }
  }
}
