/*
 * A definition asset holding a list of named definitions, looked up by name as an index, a typed
 * indexer or the definition itself.
 */
using System;
using Base.Serialization;
using UnityEngine;

namespace Base.Defs {
    [CreateAssetMenu(fileName = "NamedListDef", menuName = "Defs/Defs/NamedListDef")]
    public class NamedListDef : BaseDef {
        public NamedDefItem[] Items;

        public int GetIndex(string name) {
            // Returns the first matching item, or -1 when the name is absent.
            return Array.FindIndex(Items, i => i.Name == name);
        }

        public T GetIndex<T>(string name) where T : Indexer, new() {
            var obj = new T();
            // A name that is absent gives an indexer holding -1.
            obj.Index = GetIndex(name);
            return obj;
        }

        public BaseDef GetDef(string name) {
            int index = GetIndex(name);
            return (index >= 0) ? Items[index].Def : null;
        }

        public T GetDef<T>(string name) where T : BaseDef {
            // The cast throws when the stored def is not a T; an absent name gives null.
            return (T) GetDef(name);
        }
    }
}
