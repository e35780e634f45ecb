/*
 * Describes a UI layer as named states, each listing its active module defs, plus the state ID
 * that means off.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using UnityEngine;
using UnityEngine.Serialization;

namespace Base.UI
{
    [CreateAssetMenu(fileName = "UILayerDef", menuName = "Defs/UI/UILayerDef")]
    public class UILayerDef : BaseDef
    {
        public int OffStateID;
        public UIStateData[] UIStates;
        public TacticalModulesData TacticalModulesUsed;
        public CommonModulesData CommonModulesUsed;
        public GeoscapeModulesData GeoscapeModulesUsed;
        public HomeScreenModulesData HomeScreenModulesUsed;

        /// <summary>
        /// States listing {A, B} and {B, C} yield A, B and C, each once.
        /// </summary>
        public IEnumerable<UIModuleDef> UIModules => 
            UIStates.SelectMany(state => state.ActiveModules, (state, module) => module).Distinct();
    }
}
