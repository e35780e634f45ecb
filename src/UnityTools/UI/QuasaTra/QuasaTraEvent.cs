/*
 * Serializable named UnityEvent; Invoke forwards to UEvent's listeners.
 */
using System;
using UnityEngine.Events;

namespace UnityTools.UI.QuasaTra
{
    [Serializable]
    public class QuasaTraEvent
    {
        public string Name;
        public UnityEvent UEvent;

        public void Invoke()
        {
            UEvent.Invoke();
        }
    }
}
