/*
 * A definition asset naming the base scene that the game loads at startup, and its default level.
 */
using Base.Levels;
using UnityEngine;

namespace Base.Core {
    [CreateAssetMenu(fileName = "GameDef", menuName = "Defs/Core/Game")]
    public class GameDef : Defs.ObjectDef {
        public SceneReference BaseScene;
        public LevelDef DefaultLevelDef;
    }
}
