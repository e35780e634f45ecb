/*
 * Base definition of a tactical unit class, built around a template component set from which
 * tactical actors are created. Most queries read component defs inside that set. The actor base
 * def's game tags, compared with the shared tags from CommonHelpers, classify the unit as alien,
 * human, vehicle or mutog. Its substance tag decides organic or metallic. The inventory and
 * equipment components give the item caps. Properties such as IsHuman call their check again on
 * every read, so they reflect the template as it is now.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Build;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class TacUnitClassDef : BaseDef
    {
        [Tooltip("This component set is used as base for creating actors from this class in a tactical battle")]
        public ComponentSetDef TemplateComponentSetDef;

        /// <summary>
        /// Defaults to 0.
        /// </summary>
        [Tooltip("How much space this unit takes in a Geoscape vehicle")]
        public int Volume = 0;

        public string SpawnCommand;

        public string Name;

        [Header("Deployment")]
        public ActorDeploymentTagDef[] DeploymentTags;

        /// <summary>
        /// Null when the template has no TacticalActorViewDef.
        /// </summary>
        public ViewElementDef ClassViewElementDef => GetViewElementDef();

        /// <summary>
        /// Looked up in the template on every access; the tag checks below all go through it.
        /// </summary>
        public TacticalActorBaseDef TacticalActorBaseDef => TemplateComponentSetDef.GetComponentDef<TacticalActorBaseDef>();

        public bool IsHuman => CheckIsHuman();

        public bool IsVehicle => CheckIsVehicle();

        public bool IsMutog => CheckIsMutog();

        /// <summary>
        /// Taken from the TacticalActorDef's ConsiderForGameEnd flag.
        /// </summary>
        public bool IsTacticalStandaloneActor => TemplateComponentSetDef.GetComponentDef<TacticalActorDef>().ConsiderForGameEnd;

        public bool CheckIsAlien()
        {
            return TacticalActorBaseDef.GameTags.Contains(CommonHelpers.GetSharedGameTags().AlienTag);
        }

        public bool CheckIsHuman()
        {
            return TacticalActorBaseDef.GameTags.Contains(CommonHelpers.GetSharedGameTags().HumanTag);
        }

        public bool CheckIsVehicle()
        {
            return TacticalActorBaseDef.GameTags.Contains(CommonHelpers.GetSharedGameTags().VehicleTag);
        }

        public bool CheckIsMutog()
        {
            return TacticalActorBaseDef.GameTags.Contains(CommonHelpers.GetSharedGameTags().MutogTag);
        }

        public bool CheckIsOrganic()
        {
            var def = GetSubstanceTypeTag();
            // A unit with no substance tag counts as neither organic nor metallic.
            if (!def)
            {
                return false;
            }
            return CommonHelpers.GetSharedGameTags().Substances.IsOrganic(def);
        }

        public bool CheckIsMetallic()
        {
            var def = GetSubstanceTypeTag();
            if (!def)
            {
                return false;
            }
            return CommonHelpers.GetSharedGameTags().Substances.IsMetallic(def);
        }

        public GameTagsList GetGameTags()
        {
            // Unlike the tag checks above, this tolerates a missing actor base def and returns an
            // empty list.
            return TacticalActorBaseDef?.GameTags ?? new GameTagsList();
        }

        public SubstanceTypeTagDef GetSubstanceTypeTag()
        {
            return TacticalActorBaseDef.SubstanceTypeTag;
        }

        public int MaxInventoryItems()
        {
            // Takes the first inventory component that is not an equipment component, so ready
            // slots are not counted here; returns 0 when there is none.
            foreach (ObjectDef component in TemplateComponentSetDef.Components)
            {
                if (component is InventoryComponentDef && !(component is EquipmentComponentDef))
                {
                    return (component as InventoryComponentDef).Filter.MaxItems;
                }
            }
            return 0;
        }

        public IEnumerable<TacticalItemDef> GetTemplateBodyparts()
        {
            var skeletonBodyPart = TemplateComponentSetDef.GetComponentDef<AddonsComponentDef>().AddonsManagerDef.SkeletonChassisAddonDef;
            var bodyParts = TemplateComponentSetDef.GetComponentDef<CharacterBodyStateDef>().BodyPartsDefs;
            // Chassis addon defs come first, then the body parts; only TacticalItemDef entries are
            // kept.
            var templateDefs = skeletonBodyPart.Concat(bodyParts);
            return templateDefs.OfType<TacticalItemDef>();
        }

        public int MaxReadyItems()
        {
            foreach (ObjectDef component in TemplateComponentSetDef.Components)
            {
                if (component is EquipmentComponentDef)
                {
                    // The first equipment component's filter gives the number of ready slots; 0
                    // when there is none.
                    return (component as EquipmentComponentDef).Filter.MaxItems;
                }
            }
            return 0;
        }

        public AddonsManagerDef GetAddonsMangerDef()
        {
            // Returns null when the template has no addons component.
            return TemplateComponentSetDef.GetComponentDef<AddonsComponentDef>()?.AddonsManagerDef;
        }
        
        public ViewElementDef GetViewElementDef()
        {
            return TemplateComponentSetDef.GetComponentDef<TacticalActorViewDef>()?.ViewElementDef;
        }

        public string GetCharacterLightObjectName()
        {
            return TemplateComponentSetDef.GetComponentDef<TacticalActorViewBaseDef>().LineOfSightLightName;
        }

        public override string ToString()
        {
            // Prints the template component set.
            return TemplateComponentSetDef.ToString();
        }
    }
}
