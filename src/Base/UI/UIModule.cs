/*
 * Runtime handle for one UI module. It is created from a UIModuleDef and attached to a layer.
 * After its scene loads, it binds to the UIModuleBehavior found by scene and object name and holds
 * it until Unload clears it.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace Base.UI
{
    public sealed class UIModule : Defineable
    {
        private UILayer _layer;

        public BaseDef BaseDef { get; set; }
        public UIModuleDef UIModuleDef => this.Def<UIModuleDef>();
        public UILayer Layer => _layer;

        public Timing Time { get; private set; }
        public UIModuleBehavior Behavior { get; private set; }
        public bool Loaded => Behavior != null;
        /// <summary>
        /// Active when bound and when its behavior's state differs from the layer's off ID.
        /// </summary>
        public bool Active => Behavior != null && Behavior.StateID != Layer.UILayerDef.OffStateID;

        public void Init(BaseDef def, DefRepository repo)
        {
            BaseDef = def;
            Time = repo.GetComponent<TimeSource>().Timing;
        }

        public void SetLayer(UILayer layer)
        {
            _layer = layer;
        }

        public void InitAfterLoad()
        {
            // An already bound behavior is kept, so later calls do no search.
            if(Behavior == null) {
                Transform scn = UnityUtil.FindInScene(UIModuleDef.SceneName, UIModuleDef.ModuleName);
                if (scn == null) throw new System.InvalidOperationException($"Could not find UI module {UIModuleDef.ModuleName} in scene {UIModuleDef.SceneName}");
                Behavior = scn.GetComponent<UIModuleBehavior>();
                if (Behavior == null) throw new System.InvalidOperationException($"UI module {UIModuleDef.ModuleName} in scene {UIModuleDef.SceneName} does not have UIModuleBehavior script attached");
                // The found object is switched on at binding, before any state is applied.
                Behavior.gameObject.SetActive(true);
            }
        }

        private IEnumerator<NextUpdate> UpdateBehavior()
        {
            // Polls by object name alone each frame. Continue rechecks the loop condition, which
            // ends the wait once a behavior is found.
            while (Behavior == null)
            {
                var go = GameObject.Find(UIModuleDef.ModuleName);
                if (go != null)
                {
                    Behavior = go.GetComponent<UIModuleBehavior>();
                    if (Behavior != null) continue;
                }

                yield return NextUpdate.NextFrame;
            }
        }

        public void Unload()
        {
            // Only the reference is dropped; the scene objects go when the layer unloads the
            // scenes.
            Behavior = null;
        }
    }
}
