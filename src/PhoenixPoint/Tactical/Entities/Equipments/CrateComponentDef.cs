/*
 * Configures a crate: the prefab CrateComponent spawns as its highlight, and a will points bonus
 * that defaults to 3.
 */
using System;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    [Serializable]
    [CreateAssetMenu(fileName = "CrateComponentDef", menuName = "Defs/Entities/CrateComponent")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class CrateComponentDef : ObjectDef
    {
        /// <summary>
        /// When null, CrateComponent creates no highlight and Open skips hiding it.
        /// </summary>
        public GameObject HighlightPrefab;

        public int WillPointsBonus = 3;
    }
}
