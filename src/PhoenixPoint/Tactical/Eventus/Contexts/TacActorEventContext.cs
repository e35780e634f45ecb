/*
 * Carries one tactical actor event: the sender actor, the target actor, an optional target
 * transform and an optional ability target. Several answers are worked out from the target actor
 * only when asked for, then cached on the instance. A ladder nav link or a downward physics cast
 * finds the contact collider, and that collider feeds both the surface type and the merged game
 * tags. GetUsedItem prefers the item behind the first executing ability, and GetItemMainSwitch
 * builds on it.
 */
using Base;
using Base.Core;
using Base.Eventus;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityTools;
using UnityTools.SurfaceBlender;
using Base.UI;
using System.Linq;
using AK.Wwise;

namespace PhoenixPoint.Tactical.Eventus.Contexts
{
  public class TacActorEventContext : BaseEventContext, IWorldEventContext, IAnimatedEventContext, IGameTagsProvider, IPhysicsMaterialProvider, IUsedItemProvider, SoundEventHandlerDef.IUsedItemMainSwitchProvider
  {
    /// <summary>
    /// Filled on first use by GetGameTags and never rebuilt; it holds either the actor's own list
    /// or a new merged list.
    /// </summary>
    private GameTagsList _gameTags;
    private static PhysicMaterial _defaultMaterial;

    public TacActorEventContext(
      TacticalActor senderActor,
      TacticalActor targetActor,
      Transform targetTransform,
      TacticalAbilityTarget abilityTarget = null)
    {
      this.Sender = (object) senderActor;
      this.Actor = targetActor;
      this.TargetTransform = targetTransform;
      this.AbilityTarget = abilityTarget;
    }

    public TacticalActor Actor { get; }

    public override object Sender { get; }

    public Transform TargetTransform { get; }

    public GameTagsList GameTags => this.GetGameTags();

    /// <summary>
    /// Uses Unity's object truth test, so a missing or destroyed transform falls back to the
    /// actor's position.
    /// </summary>
    public Vector3 TargetPosition => !TargetTransform ? this.Actor.Pos : this.TargetTransform.position;

    public Animator Animator => ((TacticalActor) Sender).Animator;

    public TacticalAbilityTarget AbilityTarget { get; }

    private GameTagsList GetGameTags()
    {
      if (this._gameTags == null)
      {
        var contactCollider = this.GetContactCollider();
        // The tag provider is searched from the contact collider up through its parents; with no
        // collider there are no extra tags.
        var orDefault = (object) contactCollider == null ? null : UnityUtil.GetComponentInParent<IGameTagsProvider>(contactCollider, AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
        // The reference check stops the actor's list from being merged with itself when the
        // provider found exposes that same list.
        if (orDefault != null && (object) orDefault.GameTags != (object) this.Actor.GameTags)
        {
          this._gameTags = new GameTagsList();
          this._gameTags.AddRange(this.Actor.GameTags, GameTagAddMode.ErrorOnExistingExclusive);
          this._gameTags.AddRange(orDefault.GameTags, GameTagAddMode.ErrorOnExistingExclusive);
        }
        else
          this._gameTags = this.Actor.GameTags;
      }
      return this._gameTags;
    }

    private Collider _contactCollider;
    private SurfaceBlenderComponent _surfaceBlenderComponent;
    private SurfaceBlenderComponentResult _foundSurfaceBlenderComponentResult;

    /// <summary>
    /// Makes the ladder check and the physics cast run at most once per context, even when they
    /// found nothing.
    /// </summary>
    private bool _contactTested;

    private Collider GetContactCollider()
    {
      if (_contactTested == false)
      {
        NavLink currentNavLink = this.Actor.TacticalNav.GetCurrentNavLink();
        // On a nav link whose valid areas contain the ClimbLadder area, the collider on the link's
        // holder becomes the contact surface; if the holder has none, the cast below still runs.
        if ((currentNavLink != null ? (currentNavLink.GetValidAreas().Contains(this.Actor.TacticalNav.INavMesh.GetNavAreas(new string[] { "ClimbLadder" }))) : false))
          this._contactCollider = currentNavLink.GetHolder().GetComponent<Collider>();
        if ((UnityEngine.Object) this._contactCollider == (UnityEngine.Object) null)
        {
          // The ray starts half a unit above the target along the actor's up axis and reaches 1
          // unit, covering 0.5 above to 0.5 below; e.g. a target at y=10 with world up casts from
          // 10.5 down to 9.5.
          Vector3 origin = ((UnityEngine.Object) this.TargetTransform != (UnityEngine.Object) null ? this.TargetTransform.position : this.Actor.Pos) + this.Actor.transform.up * 1f / 2f;
          Vector3 direction = -this.Actor.transform.up;
          var physicsCast = new PhysicsCast()
          {
            Ray = new Ray(origin, direction),
            LayerMask = (int)UnityLayers.FloorAllMask,
            MaxDistance = 1f,
            SingleResult = true
          };
          if (physicsCast.Cast())
          {
            this._contactCollider = physicsCast.Results[0].Collider;
            // The blender fields are only set on this cast path; after a ladder hit they stay
            // null, so GetSurfaceType falls back to the collider's material.
            _surfaceBlenderComponent = null;
            _foundSurfaceBlenderComponentResult = null;
            if (this._contactCollider != (UnityEngine.Object) null)
            {
              _surfaceBlenderComponent = _contactCollider.GetComponent<SurfaceBlenderComponent>();
              if (_surfaceBlenderComponent != (UnityEngine.Object) null)
              {
                _foundSurfaceBlenderComponentResult = _surfaceBlenderComponent.GetSurfaceInfoAt(physicsCast.Ray);
              }
            }
          }
        }
        this._contactTested = true;
      }
      return this._contactCollider;
    }

    private static PhysicMaterial GetDefaultMaterial()
    {
      if ((UnityEngine.Object) TacActorEventContext._defaultMaterial == (UnityEngine.Object) null)
        TacActorEventContext._defaultMaterial = GameUtl.GameComponent<SharedData>().DefaultCollisionMaterial;
      return TacActorEventContext._defaultMaterial;
    }

    public SurfaceTypeInfo GetSurfaceType()
    {
      PhysicMaterial mat = (PhysicMaterial) null;
      Collider contactCollider = this.GetContactCollider();
      // A material from the surface blender wins and is flagged true. Otherwise the collider's
      // shared material, or the shared default, is flagged false. With no contact collider the
      // material is null.
      if (_foundSurfaceBlenderComponentResult?.PhysicMaterial != null)
      {
        return new SurfaceTypeInfo(_foundSurfaceBlenderComponentResult.PhysicMaterial, true);
      }
      if ((UnityEngine.Object) contactCollider != (UnityEngine.Object) null)
      {
        mat = contactCollider.sharedMaterial;
        if ((UnityEngine.Object) mat == (UnityEngine.Object) null)
          mat = TacActorEventContext.GetDefaultMaterial();
      }
      return new SurfaceTypeInfo(mat, false);
    }

    public Item GetUsedItem()
    {
      Item usedItem = (Item) null;
      TacticalAbility tacticalAbility = this.Actor.ExecutingAbilities.FirstOrDefault<TacticalAbility>();
      if (tacticalAbility != null)
        usedItem = tacticalAbility.Source as Item;
      // If there is no executing ability or its Source is not an Item, the selected equipment is
      // used instead, and that may be null.
      if (usedItem == null)
        usedItem = this.Actor.Equipments.SelectedEquipment;
      return usedItem;
    }

    public AK.Wwise.Switch GetItemMainSwitch()
    {
      // A null or non-tactical item yields no switch.
      if ((GetUsedItem() as TacticalItem) == null)
        return null;
      return (GetUsedItem() as TacticalItem)?.TacticalItemDef.MainSwitch;
    }
  }
}
