/*
 * Identifies a UI module by its GameObject's name and its scene's name. Target resolves that pair
 * to a live behavior, or records the pair from one when assigned.
 */
using System.Linq;
using Base.Defs;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace Base.UI
{
    [CreateAssetMenu(fileName = "UIModuleDef", menuName = "Defs/UI/UIModuleDef")]
    public class UIModuleDef : BaseDef
    {
        [FormerlySerializedAs("Name")] 
        public string ModuleName;
        public string SceneName;

        public UnityEngine.SceneManagement.Scene SourceScene => UnityEngine.SceneManagement.SceneManager.GetSceneByName(this.SceneName);

        public UIModuleBehavior Target
        {
            // Searches all active loaded behaviors on each read and returns null when none matches
            // both names.
            get => FindObjectsOfType<UIModuleBehavior>().FirstOrDefault(m =>
                m.name == ModuleName && m.gameObject.scene.name == SceneName);
            set
            {
                ModuleName = value.name;
                SceneName = value.gameObject.scene.name;
            }
        }
    }
}
