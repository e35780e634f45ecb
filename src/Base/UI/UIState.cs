/*
 * Serializable description of a UI state: its id, whether it is modal, which UI modules and input
 * sets it enables, and optional cursor settings. Also a MonoBehaviour base for state data that
 * finds an instance of itself in the scene by tag, or creates one.
 */
using System.Linq;
using Base.UI.FreeCursor;
using Base.Input;
using UnityEngine;

namespace Base.UI
{
    [System.Serializable]
    public sealed class UIStateData
    {
        public string Name;
        public int StateID;
        public bool IsModal;
        [Tooltip("only valid UI States should set cursor settings or their lack of")]
        public bool SetControllerSettings = true;
        public FreeCursorSettingsDef ControllerSettings;
        public UIModuleDef[] ActiveModules;
        public InputSetDef[] InputSets;

        public bool IsModuleActive(UIModuleDef module)
        {
            return ActiveModules.Contains(module);
        }
    }

    [System.Serializable]
    public abstract class UIStateDataComp : MonoBehaviour
    {
        /// <summary>
        /// Returns the first scene object that shares this object's tag. If there is none, it
        /// returns a new Instantiate copy when allowed, and otherwise null. Any object with the
        /// same tag counts as a match.
        /// </summary>
        public GameObject GetIngameInstance(bool instantiateIfNeeded)
        {
            var instance = GameObject.FindGameObjectsWithTag(gameObject.tag);
            if (!Global.IsEmpty(instance))
            {
                return instance[0];
            }

            if (!instantiateIfNeeded)
            {
                return null;
            }

            return Instantiate(gameObject);
        }
    }
}
