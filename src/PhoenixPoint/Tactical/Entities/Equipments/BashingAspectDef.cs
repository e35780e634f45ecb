using System;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    // Token: 0x02000403 RID: 1027
    [DefTarget(typeof(BashingAspect))]
    [CreateAssetMenu(fileName = "BashingAspectDef", menuName = "Defs/Entities/BashingAspect")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [Serializable]
    public class BashingAspectDef : BaseDef
    {
        // Token: 0x0400163A RID: 5690
        [Header("Child: Use parent's payload")]
        [Header("Parent: Use this payload with NumOfShots = count of subAddons with Child type aspect")]
        [Header("Standalone: Use this payload")]
        [Header("Bashing Aspect")]
        public BashingAspectDef.BashingAspectType AspectType;

        // Token: 0x0400163B RID: 5691
        public GameTagDef SubAddonCombinationTag;

        // Token: 0x0400163C RID: 5692
        [Tooltip("If this aspect is attached to a weapon then use the weapon's DamagePayload instead")]
        public bool UseWeaponPayload;

        // Token: 0x0400163D RID: 5693
        [Space]
        public float MaxRange;

        // Token: 0x0400163E RID: 5694
        public DamagePayload DamagePayload;

        // Token: 0x02000405 RID: 1029
        public enum BashingAspectType
        {
            // Token: 0x04001642 RID: 5698
            Standalone,
            // Token: 0x04001643 RID: 5699
            Parent,
            // Token: 0x04001644 RID: 5700
            Child
        }
    }
}
