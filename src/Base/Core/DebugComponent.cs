/*
 * Keeps the active debug-draw backends and draws them in the editor's gizmo pass at the current
 * time of the TimeSource on the same object. Awake creates one Unity draw and one GL draw.
 * OnDestroy disposes all of them and releases the debug contexts. The class also maps AI actions
 * to icons for debug display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Utils;
using Base.Utils.Dbg;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.AI.Actions;
using UnityEngine;

namespace Base.Core {
    public class DebugComponent : MonoBehaviour {
        private readonly List<DebugDraw> _debugDraws = new List<DebugDraw>();

        public ItemClassificationTagDef GunWeaponTagDef;
        public ItemClassificationTagDef ExplosiveWeaponTagDef;
        public Sprite DefaultActionIcon;
        public Sprite GunActionIcon;
        public Sprite ExplosiveActionIcon;
        public SpriteAIActionsPair[] AiActionsIcons;
        public Timing Timing { get; private set; }
        
        private void Awake() {
            // Needs a TimeSource on the same game object; until Awake has run, Timing stays null.
            Timing = GetComponent<TimeSource>().Timing;
            CreateDebugDraw<UnityDebugDraw>();
            CreateDebugDraw<GLDebugDraw>();
        }
        
        private void OnDestroy() {
            while (_debugDraws.Count > 0) DisposeDebugDraw(_debugDraws.Last());
            DbgContext.ReleaseAll();
        }

        public DebugDraw CreateDebugDraw(Type drawType) {
            // The type must derive from DebugDraw and have a public parameterless constructor, or
            // creation or the cast throws.
            var debugDraw = (DebugDraw)Activator.CreateInstance(drawType);
            _debugDraws.Add(debugDraw);
            return debugDraw;
        }
        
        public T CreateDebugDraw<T>() where T : DebugDraw {
            return (T) CreateDebugDraw(typeof(T));
        }
        
        public void DisposeDebugDraw(DebugDraw draw) {
            _debugDraws.Remove(draw);
            draw.Dispose();
        }

        public T GetDebugDraw<T>() {
            // Gives the first registered draw of that type, or the type's default when none is
            // registered.
            return _debugDraws.OfType<T>().FirstOrDefault();
        }
		
        /// <summary>
        /// get the appropriate icon for the current action def
        /// Gun is checked via the GunClassTag on the equipment def, everything else goes through the one-to-many action def to sprite pair list
        /// </summary>
        /// <param name="scoredTarget"></param>
        /// <returns></returns>
        public Sprite GetIconForAIActionDef(AIScoredTarget scoredTarget) {
            // The first pair whose action list holds the action wins, so the order of
            // AiActionsIcons settles overlaps.
            foreach (var aip in AiActionsIcons) {
                if (aip.Actions.Contains(scoredTarget.Action.ActionDef)) {
                    // Only move-and-attack actions look at the target's weapon tag. A gun or
                    // explosive tag replaces the pair's sprite; any other tag keeps it.
                    if (scoredTarget.Action is AIActionMoveAndAttack) {
                        var tacAITarget = (scoredTarget.Target as PhoenixPoint.Tactical.AI.TacAITarget);
                        var itemClassificationTagDef = tacAITarget.Equipment.ItemClassTag;
                        
                        if (itemClassificationTagDef == GunWeaponTagDef) return GunActionIcon;
                        else if (itemClassificationTagDef == ExplosiveWeaponTagDef) return ExplosiveActionIcon;
                        else return aip.Sprite;
                    }
                    else return aip.Sprite;
                }
            }

            return DefaultActionIcon;
        }
        
        private void OnDrawGizmos() {
            // Skips drawing when Awake has not set Timing, for example while the editor is not
            // playing.
            if (Timing == null) return;
            var time = Timing.Now;
            foreach (var draw in _debugDraws) draw.DrawAll(time);
        }
    }
}
