/*
 * A serializable Unity tag name that reads null as an empty string and converts implicitly to
 * string.
 */
using System;
using UnityEngine;

namespace Base.Utils {
    [Serializable]
    public struct UnityTag {
        [SerializeField] private string _name;

        public string Name {
            get => _name ?? "";
            set => _name = value;
        }

        /// <summary>
        /// Both null and "" count as invalid.
        /// </summary>
        public bool Valid => Name != "";
        
        public static implicit operator string(UnityTag tag) => tag.Name;
        
        public UnityTag(string name) {
            _name = name;
        }
    }
}
