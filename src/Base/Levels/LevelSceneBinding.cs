using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Levels
{
    /// <summary>
    /// A binding between a loaded level scene and a level def. LevelDef can be null. LevelScenes can be empty.
    /// </summary>
    [ Serializable ]
    [ SerializeType( SerializeMembersByDefault = SerializeMembersType.SerializeOwn ) ]
    public
    class LevelSceneBinding
    {
        public List<SceneReference> LevelScenes = new List<SceneReference>();
        [ DontExpandInInspector ]
        public LevelDef LevelDef;
        public bool ForceLoad;
        /// <summary>
        /// Omitted from serialization; callers supply it separately, as Level.LoadCrt does from the
        /// savegame metadata.
        /// </summary>
        [NonSerialized]//we are sending the levelparams (and levelscenes) out of band so we don't store them again in the savegame
        public ILevelParams LevelParams = null;

        public 
        LevelSceneBinding Clone( )
        {
            // Copies the scene list so edits to the clone do not alter this binding; the def and
            // params are shared.
            return new LevelSceneBinding
            {
                LevelDef = LevelDef,
                LevelScenes = new List<SceneReference>( LevelScenes ),
                ForceLoad = ForceLoad,
                LevelParams = LevelParams
            };
        }

        public
        LevelSceneBinding CloneAndAddLevelParams( ILevelParams levelParams )
        {
            // Leaves this binding unchanged and returns a copy holding the given params.
            var result = Clone();
            result.LevelParams = levelParams;
            return result;
        }

        public override string ToString()
        {
            return $"LevelDef: {LevelDef} LevelScenes: {String.Join(", ", LevelScenes.Select(ls => ls.SceneName))} LevelParams: {LevelParams}";
        }
    }
}
