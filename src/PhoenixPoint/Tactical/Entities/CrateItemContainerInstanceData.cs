/*
 * Carries a crate container's one extra saved value, IsOpen, on top of the base item container
 * data. CrateItemContainer writes it when recording and reads it to reopen the crate.
 */
using PhoenixPoint.Common.Entities.Addons;
using Base.Core;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Entities.Effects;
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using Base.Serialization;
using Base.Entities.Effects.ApplicationConditions;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base;
using Base.Entities;
using PhoenixPoint.Common.Entities;

namespace PhoenixPoint.Tactical.Entities
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class CrateItemContainerInstanceData : ItemContainerInstanceData
    {
        // Fields
        public bool IsOpen;
    }
}
