/*
 * Fills one objective line of a results list with the objective summary and the experience it
 * earned.
 */
using Base.UI;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class ObjectiveResultElement : MonoBehaviour
    {
        [Header("Linkable objects")]
        [LinkableUIAsset] public Text ObjectiveName;
        [LinkableUIAsset] public Text ExperienceReward;

        public int Experience { get; private set; }

        public void Initialize(FactionObjective objective)
        {
            ObjectiveName.text = objective.GetSummary();
            // Experience counts only for achieved objectives, and any other state shows 0. The
            // value stays readable through Experience after setup.
            Experience = objective.State == FactionObjectiveState.Achieved ? objective.GetActualExperienceReward() : 0;
            ExperienceReward.text = Experience.ToString();
        }
    }
}
