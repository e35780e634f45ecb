/*
 * Asset definition holding one flammability value, default 1. GetFlammability reads it when the
 * def is set as an override or on the TacObjectDef.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
    [CreateAssetMenu(fileName = "FlammableGameplayDef", menuName = "Defs/Levels/Destruction/FlammableGameplayDef")]
    public class FlammableGameplayDef : BaseDef
    {
        public float Flammability = DestructableBase.DefaultFlammability;
    }
}
