/*
 * Fills the non-portrait parts of one squad member slot: class icons, mounted-state icons and
 * level text. Its Actor comes from the portrait controller, so it is only set once the portrait
 * has its soldier data.
 */
using System.Collections.Generic;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class SquadMemberScrollerElement : MonoBehaviour
    {
        public GameObject[] StandByIcons;
        public GameObject[] OverwatchIcons;
        public UITooltipText MemberTooltip;
        public SquadMemberPortraitController SoldierPortrait;
        public ActorClassIconElement[] ActorClassIconElements;
        public Text[] SoldierLevels;
        public GameObject[] MountedStates;
        public List<UIActionPoints> UIActionPoints;
        public List<ValueBarElement> WillPointsBar;
        public OffMapStatusDef OffMapStatusDef;

        public TacticalActor Actor => SoldierPortrait.Actor;

        public void InitSquadMemberScrollerElement(TacticalActor actor)
        {
            foreach (var classIconElement in ActorClassIconElements)
            {
                classIconElement.SetClassIcons(actor.ClassViewElementDefs);
            }

            // Mounted-state icons are shown only when the actor has the status named by
            // OffMapStatusDef.
            bool isOffMap = actor.Status.HasStatus(OffMapStatusDef);
            foreach (var icon in MountedStates)
            {
                icon.gameObject.SetActive(isOffMap);
            }

            foreach (var level in SoldierLevels)
            {
                // Level text is blanked first, so actors without LevelProgression show no level.
                level.text = "";
                if (actor.LevelProgression != null)
                {
                    level.text = $"{actor.LevelProgression.Level}";
                }
            }
        }
    }
}
