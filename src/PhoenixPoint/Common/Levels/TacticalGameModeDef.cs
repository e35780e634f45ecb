/*
 * Tactical game mode definition listing scene and params pairs. Each read of LevelSceneBinding
 * picks a random pair and returns that scene's binding cloned with its params, so two reads can
 * give different levels.
 */
using System;
using Base;
using Base.Levels;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;

namespace PhoenixPoint.Common.Levels
{
    [CreateAssetMenu(fileName = "TacticalGameModeDef", menuName = "Defs/GameMode/TacticalGameMode")]
    public class TacticalGameModeDef : GameModeDef
    {
        [Serializable]
        public class LevelWithParams
        {
            public LevelSceneDef LevelSceneDef;
            /// <summary>
            /// Initialized so that each new entry has params instead of null.
            /// </summary>
            public TacticalGameParams LevelParams = new TacticalGameParams();
        }

        public LevelWithParams[] Levels;

        public override LevelSceneBinding LevelSceneBinding
        {
            get
            {
                LevelWithParams randomElement = this.Levels.GetRandomElement(null);
                return randomElement.LevelSceneDef.Binding.CloneAndAddLevelParams(randomElement.LevelParams);
            }
        }
    }
}
