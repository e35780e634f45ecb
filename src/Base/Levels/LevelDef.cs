/*
 * Level asset definition that names its default level params def, which may be left null.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Levels
{
    [SerializeType( InheritCustomCreateFrom = typeof( BaseDef ) )]
    [CreateAssetMenu( fileName = "LevelDef", menuName = "Defs/Levels/Level" )]
    public
    class LevelDef : ObjectDef
    {
        public LevelParamsDef DefaultLevelParamsDef = null;
    }
}
