/*
 * Finds the game object by its "GameController" tag and reaches the game, its levels and UI
 * components through it. Most helpers return null when no game object exists or nothing matches.
 * The level lookups go through Game.GetContainingLevel, which logs when no level holds the object
 * or scene.
 */
using System.IO.Compression;
using Base.Defs;
using Base.Levels;
using Base.UI.InGameLoadingScreen;
using Base.UI.MessageBox;
using PhoenixPoint.Tactical;
using ValneTix.ConsoleCursors;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Base.Core {
    public static class GameUtl {
        public static bool AllUnlocked = false;
        public static bool BuildInstant;

        public static GameObject Game() {
            var gameGo = GameObject.FindGameObjectWithTag("GameController");
            // Unity's bool conversion treats a destroyed object as missing, so a destroyed game
            // object also gives a real null here.
            return gameGo ? gameGo : null;
        }

        public static T GameComponent<T>() where T : class {
            var gameGo = Game();
            return gameGo != null ? gameGo.GetComponent<T>() : null;
        }

        public static Level LevelComponentOf(this GameObject obj) {
            return Game()?.GetComponent<Game>().GetContainingLevel(obj);
        }

        /// <summary>
        /// Gives null when there is no game, no containing level, or no such component on that
        /// level.
        /// </summary>
        public static T LevelComponentOf<T>(GameObject obj) where T : class {
            var gameGo = Game();
            if (gameGo == null) return null;
            var level = gameGo.GetComponent<Game>().GetContainingLevel(obj);
            return level == null ? null : level.GetComponent<T>();
        }

        public static GameObject LevelOf(GameObject obj) {
            // Expects a containing level to exist; unlike the other helpers, it has no null
            // result.
            return LevelComponentOf(obj).gameObject;
        }

        public static Level LevelComponentOf(Scene scene) {
            return Game()?.GetComponent<Game>().GetContainingLevel(scene);
        }

        public static T LevelComponentOf<T>(Scene scene) where T : class {
            var level = LevelComponentOf(scene);
            return level == null ? null : level.GetComponent<T>();
        }

        public static Level CurrentLevel() {
            return Game()?.GetComponent<Game>().CurrentLevel;
        }
        
        public static MessageBox GetMessageBox() { return Game()?.GetComponentInChildren<MessageBox>(); }

        public static InGameLoadingCurtain GetInGameLoadingCurtain() { return Game()?.GetComponentInChildren<InGameLoadingCurtain>(); }

        /// <summary>
        /// The true argument lets the search find the controller on inactive children too.
        /// </summary>
        public static FreeCursorController GetFreeCursorController() { return Game()?.GetComponentInChildren<FreeCursorController>(true); }
    }
}
