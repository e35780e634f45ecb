/*
 * Geoscape game mode definition with one scene and its GeoscapeGameParams, plus tutorial scene and
 * params pairs. Reading LevelSceneBinding asks the scene's binding for a clone with those params
 * added, so every read builds a new binding object.
 */
using System;
using Base.Levels;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Common.Levels
{
    [CreateAssetMenu(fileName = "GeoscapeGameModeDef", menuName = "Defs/GameMode/GeoscapeGameMode")]
    public class GeoscapeGameModeDef : GameModeDef
    {
        [Serializable]
        public class LevelWithParams
        {
            public LevelSceneDef LevelSceneDef;
            /// <summary>
            /// Initialized so that a newly created entry has params instead of null.
            /// </summary>
            public GeoscapeGameParams LevelParams = new GeoscapeGameParams();
        }
        [Serializable]
        public struct TutorialLevelParam
        {
            public LevelSceneDef SceneDef;
            public LevelParamsDef LevelParamDef;
        }

        public LevelWithParams Level;
        public TutorialLevelParam[] TutorialLevels;
        public override LevelSceneBinding LevelSceneBinding
        {
            get
            {
                return Level.LevelSceneDef.Binding.CloneAndAddLevelParams(Level.LevelParams);
            }
        }
    }
}
