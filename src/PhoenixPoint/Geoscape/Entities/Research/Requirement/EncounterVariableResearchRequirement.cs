/*
 * Watches one named encounter variable in the level's event system and compares it with a
 * configured value using the def's operation. As a state requirement, CheckState reads the
 * variable's current value and passes if the comparison holds or the base check does. Separately,
 * each time the variable is set to a value that satisfies the comparison, progress rises by one.
 * The level controller is cached in OnInitialize; until then Level looks it up again on every
 * access.
 */
using PhoenixPoint.Geoscape.Levels;
using Base.Core;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    public class EncounterVariableResearchRequirement : ResearchRequirement
    {
        private GeoLevelController _level;

        public override bool IsAStateRequirement => true;
        /// <summary>
        /// While _level is still null, each access performs a fresh lookup from the current level.
        /// </summary>
        public GeoLevelController Level => _level ?? GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

        public EncounterVariableResearchRequirement(ResearchRequirementDef def) : base(def)
        {
        }

        protected override void OnInitialize(GeoFaction faction)
        {
            base.OnInitialize(faction);
            this._level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
        }

        protected override void SubscribeEvents(GeoFaction faction)
        {
            Level.EventSystem.VariableSet += OnVariableSet;
        }
        protected override void UnsubscribeEvents(GeoFaction faction)
        {
            Level.EventSystem.VariableSet -= OnVariableSet;
        }

        public override bool CheckState(GeoFaction faction)
        {
            var requirementDef = RequirementDef as EncounterVariableResearchRequirementDef;
            var value = Level.EventSystem.GetVariable(requirementDef.VariableName);
            // The name passed is the def's own, so the name check in CheckVariable always passes
            // here and only the comparison decides.
            return this.CheckVariable(requirementDef.VariableName, value) || base.CheckState(faction);
        }

        private bool CheckVariable(string variable, int value)
        {
            var variableReqDef = RequirementDef as EncounterVariableResearchRequirementDef;

            // Every variable change in the level reaches OnVariableSet, so changes to other
            // variables are filtered out here.
            if (variable != variableReqDef.VariableName)
                return false;

            // Stays false for any operation value outside the five enum cases.
            bool conditionMet = false;
            // Example: with GreaterOrEqual and Value 3, a current value of 3 or 5 passes and a
            // value of 2 fails.
            switch (variableReqDef.Operation)
            {
                case EncounterVariableResearchRequirementDef.EncounterVariableRequirementOperation.Less:
                    conditionMet = value < variableReqDef.Value;
                    break;
                case EncounterVariableResearchRequirementDef.EncounterVariableRequirementOperation.LessOrEqual:
                    conditionMet = value <= variableReqDef.Value;
                    break;
                case EncounterVariableResearchRequirementDef.EncounterVariableRequirementOperation.Equal:
                    conditionMet = value == variableReqDef.Value;
                    break;
                case EncounterVariableResearchRequirementDef.EncounterVariableRequirementOperation.GreaterOrEqual:
                    conditionMet = value >= variableReqDef.Value;
                    break;
                case EncounterVariableResearchRequirementDef.EncounterVariableRequirementOperation.Greater:
                    conditionMet = value > variableReqDef.Value;
                    break;
            }
            return conditionMet;
        }

        private void OnVariableSet(string variable, int value)
        {
            // Each qualifying set adds one, so setting the variable to a matching value twice
            // counts twice.
            if (!this.CheckVariable(variable, value))
                return;

            UpdateProgress(1);
        }
    }
}
