/*
 * Def holding a level scene binding plus raw data. Validate runs on enable and replaces a null
 * Binding with an empty one.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Levels
{
    public
    class LevelSceneDef : BaseDef
    {
        public LevelSceneBinding Binding;

        public uint    Crc32C;

        [ HideInInspector ]
        public byte[] NativeData;

        public void Validate( )
        {
            if (Binding == null)
            {
                Binding = new LevelSceneBinding();
            }
        }
        protected void OnEnable( )
        {
            base.OnEnable();
            Validate();
        }

    }
}
