using UnityEngine;

namespace Base.Eventus
{
    /// <summary>
    /// Event context with a sender and the transform where the event happens.
    /// </summary>
    public class SimpleWorldEventContext : BaseEventContext, IWorldEventContext
    {
        public SimpleWorldEventContext(object sender, Transform targetTransform)
        {
            Sender = sender;
            TargetTransform = targetTransform;
        }

        public override object Sender { get; }

        public Transform TargetTransform { get; }

        public Vector3 TargetPosition => TargetTransform.position;
    }
}
