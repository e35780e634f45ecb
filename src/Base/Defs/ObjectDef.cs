/*
 * A definition that can supply a prefab, either its own or one inherited from a source definition.
 */
using System;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Defs {
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ObjectDef : BaseDef {
        [NonSerialized]
        [SerializeMember]
        public ObjectDef PrefabSource;
        public UnityEngine.Object Prefab;

        public override UnityEngine.Object GetPrefab() {
            // The object's own prefab wins; otherwise the source chain is followed, and the result
            // is null when neither has one.
            if (Prefab != null) return Prefab;
            return PrefabSource?.GetPrefab();
        }
    }
}
