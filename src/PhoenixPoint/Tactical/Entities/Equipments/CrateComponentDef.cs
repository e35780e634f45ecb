using System;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    // Token: 0x020003FA RID: 1018
    [Serializable]
    [CreateAssetMenu(fileName = "CrateComponentDef", menuName = "Defs/Entities/CrateComponent")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class CrateComponentDef : ObjectDef
    {
        // Token: 0x04001624 RID: 5668
        public GameObject HighlightPrefab;

        // Token: 0x04001625 RID: 5669
        public int WillPointsBonus = 3;
    }
}
