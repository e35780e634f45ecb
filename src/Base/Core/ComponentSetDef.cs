/*
 * A definition asset for a component set: an optional tag and layer, plus the component
 * definitions that ComponentSet creates on its object.
 */
using Base.Defs;
using Base.Serialization.General;
using Base.Utils;
using UnityEngine;

namespace Base.Core {
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    [CreateAssetMenu(fileName = "ComponentSetDef", menuName = "Defs/Core/ComponentSetDef")]
    public class ComponentSetDef : ObjectDef {
        public UnityTag GameObjectTag;
        public UnityLayer GameObjectLayer;
        public ObjectDef[] Components;

        /// <summary>
        /// Returns the first entry in Components that is of the requested type, or null if none is,
        /// so the array order decides between matches.
        /// </summary>
        public TComponentDef GetComponentDef<TComponentDef>() where TComponentDef : ObjectDef {
            foreach (var componentDef in Components) {
                if (componentDef is TComponentDef comp) return comp;
            }
            return null;
        }
    }
}
