using UnityEngine;

namespace Base.Eventus
{
    /// <summary>
    /// What an event is played with: who sent it, read by filters and handlers.
    /// </summary>
    public abstract class BaseEventContext
    {
        public abstract object Sender { get; }

        /// <summary>
        /// The sender's transform when the sender is a component or a game object, else null.
        /// </summary>
        public Transform SenderTransform
        {
            get
            {
                if (Sender is Component component) {
                    return component ? component.transform : null;
                }
                if (Sender is GameObject gameObject) {
                    return gameObject ? gameObject.transform : null;
                }
                return null;
            }
        }
    }
}
