/*
 * Config def for the encounter variable check. It names the variable, the value to compare against
 * and the comparison, and creates an EncounterVariableResearchRequirement for itself.
 */
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    [SerializeType(InheritCustomCreateFrom = typeof(ResearchRequirementDef))]
    public class EncounterVariableResearchRequirementDef : ResearchRequirementDef
    {
        public string VariableName;
        /// <summary>
        /// With only the name set, these defaults give the test "variable equals 1".
        /// </summary>
        public int Value = 1;
        public EncounterVariableResearchRequirementDef.EncounterVariableRequirementOperation Operation = EncounterVariableResearchRequirementDef.EncounterVariableRequirementOperation.Equal;

        public override ResearchRequirement Instantiate()
        {
            return new EncounterVariableResearchRequirement(this);
        }

        /// <summary>
        /// Each operation places the variable's current value on the left and Value on the right.
        /// </summary>
        public enum EncounterVariableRequirementOperation
        {
            Less,
            LessOrEqual,
            Equal,
            GreaterOrEqual,
            Greater,
        }
    }
}
