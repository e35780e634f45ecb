/*
 * Shows the current faction's objectives as ObjectiveElement instances in a container, created
 * from a prefab through UIUtil.EnsureActiveComponentsInContainer. A single text objective can
 * replace that list, and the container can be emptied.
 */
using Base;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Tactical.View.ViewControllers;
using hoenixPoint.Tactical.View.ViewControllers;
using System.Linq;
using PhoenixPoint.Tactical.Levels.FactionObjectives;

namespace PhoenixPoint.Tactical.View.ViewModules
{
    /// <summary>
    /// View module for faction objectives info on the right hand side of the screen.
    /// </summary>
    public class UIModuleObjectives : UIModuleBehavior
    {
        [LinkableUIAsset]
        public ObjectiveElement ObjectivePrefab;

        [LinkableUIAsset]
        public UnityEngine.Transform ObjectivesContainer; // container for objectives
        private TacticalViewContext _context;

        /// <summary>
        /// When false, Init leaves the container and the context untouched; SetObjective and
        /// ClearObjectives do not check this flag.
        /// </summary>
        public bool UseMissionObjectives { get; set; } = true;

        public void Init(TacticalViewContext Context)
        {
            if (this.UseMissionObjectives == false)
                return;

            _context = Context;

            // Objectives flagged as UI-hidden are filtered out, and the callback binds each
            // remaining one to an element.
            var objectives = _context.LevelController.CurrentFaction.Objectives.Where(p => p.IsUiHidden == false);

            UIUtil.EnsureActiveComponentsInContainer(ObjectivesContainer, ObjectivePrefab, objectives,
                (ObjectiveElement element, FactionObjective objective) =>
                {
                    element.SetObjective(objective);
                });

        }

        public void SetObjective(string description)
        {
            UIUtil.EnsureActiveComponentsInContainer(ObjectivesContainer, ObjectivePrefab, Global.Enumerate(new []{description}),
                (ObjectiveElement elem, string desc) => { elem.SetObjective(desc); });
        }

        public void ClearObjectives()
        {
            // Passing a count of 0 asks for no active elements in the container.
            UIUtil.EnsureActiveComponentsInContainer(ObjectivesContainer, ObjectivePrefab, 0);
        }
    }
}
