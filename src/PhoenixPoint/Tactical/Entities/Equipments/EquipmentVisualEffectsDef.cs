/*
 * Asset listing the flash, smoke and shell prefabs for an equipment, and the name of the model
 * transform shells are ejected from.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    [CreateAssetMenu(fileName = "EquipmentVisualEffectsDef", menuName = "Defs/Entities/EquipmentVisualEffects")]
    public class EquipmentVisualEffectsDef : BaseDef
    {
        public GameObject Flash;

        public GameObject Smoke;

        public GameObject Shell;

        public string ShellEjectionPoint = "EXT_ShellPoint";
    }
}
