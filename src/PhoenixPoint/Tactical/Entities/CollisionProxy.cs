/*
 * Raises the "RagdollFall" event through EventusManager, with the stored context, when this object
 * collides with something on the Environment layer. Nothing is raised until SetEnabled(true), and
 * the context is whatever SetContext last stored.
 */
using Base.Core;
using Base.Eventus;
using PhoenixPoint.Common.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    public class CollisionProxy : MonoBehaviour
    {
        private bool _enabled;
        private BaseEventContext _context;

        public void SetEnabled(bool enabled)
        {
            _enabled = enabled;
        }

        public void SetContext(BaseEventContext context)
        {
            _context = context;
        }

        public void OnCollisionEnter(Collision collision)
        {
            if (!_enabled)
            {
                return;
            }

            var layer = collision.gameObject.layer;

            // Tests whether the collided object is on the environment layer.
            if (layer == UnityLayers.Environment.Index)
            {
                GameUtl.GameComponent<Base.Eventus.EventusManager>().RaiseEvent("RagdollFall", _context);
            }
        }
    }
}
