/*
 * Runs a serialized list of timed actions once, when the component awakes. Awake walks every entry
 * and, by its action, starts a coroutine that waits the entry's delay in seconds before activating
 * or deactivating its target or reloading a scene. Destruction is instead handed to Unity's
 * delayed Destroy.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandardAssets.Utility
{
    public class TimedObjectActivator : MonoBehaviour
    {
        /// <summary>
        /// The array is wrapped in an Entries object, so it sits one level deep in the serialized
        /// data.
        /// </summary>
        public Entries entries = new Entries();

        private void Awake()
        {
            foreach (Entry entry in this.entries.entries)
            {
                switch (entry.action)
                {
                    case Action.Activate:
                        base.StartCoroutine(this.Activate(entry));
                        break;

                    case Action.Deactivate:
                        base.StartCoroutine(this.Deactivate(entry));
                        break;

                    case Action.Destroy:
                        // Destroy takes the delay itself, so no coroutine is needed for this
                        // action.
                        UnityEngine.Object.Destroy(entry.target, entry.delay);
                        break;

                    case Action.ReloadLevel:
                        base.StartCoroutine(this.ReloadLevel(entry));
                        break;
                }
            }
        }

        private IEnumerator Activate(Entry entry)
        {
            yield return new WaitForSeconds(entry.delay);
            entry.target.SetActive(true);
        }

        private IEnumerator Deactivate(Entry entry)
        {
            yield return new WaitForSeconds(entry.delay);
            entry.target.SetActive(false);
        }

        private IEnumerator ReloadLevel(Entry entry)
        {
            yield return new WaitForSeconds(entry.delay);
            // Index 0 is the first of the currently loaded scenes. Loading it by name in the
            // default single mode replaces all loaded scenes.
            Scene sceneAt = SceneManager.GetSceneAt(0);
            SceneManager.LoadScene(sceneAt.name);
        }

        public enum Action
        {
            Activate,
            Deactivate,
            Destroy,
            ReloadLevel,
            Call
        }

        [Serializable]
        public class Entries
        {
            public TimedObjectActivator.Entry[] entries;
        }

        [Serializable]
        public class Entry
        {
            public GameObject target;
            public TimedObjectActivator.Action action;
            public float delay;
        }
    }
}
