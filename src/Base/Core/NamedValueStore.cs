/*
 * A store of named object values that raises an event whenever a value really changes, giving the
 * name, the new value and the old one. A value that is missing counts as null.
 */
using System;
using System.Collections.Generic;

namespace Base.Core {
    public class NamedValueStore {
        public delegate void OnValueChangedHandler(string name, object newVal, object prevVal);
        
        public event OnValueChangedHandler OnValueChangedEvent;

        private void ValueChanged(string name, object newVal, object prevVal) {
            // No event fires for the same reference or for equal values, so setting a boxed 5 over
            // a stored 5 is silent.
            if(newVal == prevVal || (newVal != null && newVal.Equals(prevVal))) return;
            OnValueChangedEvent?.Invoke(name, newVal, prevVal);
        }

        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void AddValue(string name, object val) {
            // Dictionary.Add throws for a name that already exists; use SetValue to overwrite.
            Values.Add(name, val);
            ValueChanged(name, val, null);
        }

        public bool RemoveValue(string name) {
            var prevVal = GetValue(name);
            var res = Values.Remove(name);
            // Removing a missing name, or one holding null, raises no event and returns false only
            // in the first case.
            ValueChanged(name, null, prevVal);
            return res;
        }
        
        public object GetValue(string name) {
            Values.TryGetValue(name, out object val);
            return val;
        }
        
        public void SetValue(string name, object val) {
            var prevVal = GetValue(name);
            Values[name] = val;
            ValueChanged(name, val, prevVal);
        }
        
        public T Get<T>(string name, T defaultVal = default) {
            var val = GetValue(name);
            // A missing name or a value of another type yields defaultVal; a stored int 3 read
            // with Get<string> returns the default.
            if (!(val is T)) val = defaultVal;
            return (T)val;
        }
        
        public void Set<T>(string name, T val) {
            SetValue(name, val);
        }
    }
}
