/*
 * Names a group of InputMapDef actions that are enabled together. InputController resolves each
 * name when the set is applied, so later edits take effect only on the next set change.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace Base.Input
{
    public class InputSetDef : BaseDef
    {
        [HideInInspector]
        public string[] ActionNames;
        
        private void Awake()
        {
            // Guarantees a non-null array before the add and remove methods use it.
            if (ActionNames == null)
            {
                ActionNames = new string[0];
            }
        }
        
        public void SetActions(params string[] actions)
        {
            // Copies the argument, keeping its order and any duplicates.
            ActionNames = actions.ToArray();
        }

        public void AddActions(params string[] actions)
        {
            // Merging through a HashSet drops duplicates, and the resulting order is not
            // guaranteed.
            HashSet<string> set = new HashSet<string>();
            set.AddRange(ActionNames);
            set.AddRange(actions);

            ActionNames = set.ToArray();
        }

        public void RemoveActions(params string[] actions)
        {
            HashSet<string> set = new HashSet<string>(ActionNames);
            set.RemoveRange(actions);

            ActionNames = set.ToArray();
        }
    }
}
