/*
 * One soldier row of a results list. Initialize stores the actor and shows class icons and name,
 * plus level, earned experience and progress when the actor has level progression. It then picks a
 * status with GetSoldierStatus and shows it through SetStatus. Status texts and colours come from
 * inspector-set SoldierStatus entries, one per StatusType. The experience setters let a caller
 * change the shown experience and its colour after setup.
 */
using System;
using AK.Wwise;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class SoldierResultElement : MonoBehaviour
    {
        [Header("Linkable objects")]
        [LinkableUIAsset] public ActorClassIconElement ClassIcon;
        [LinkableUIAsset] public Text SoldierName;
        [LinkableUIAsset] public Text EarnedExperience;
        [LinkableUIAsset] public Text Status;
        [LinkableUIAsset] public Slider LevelProgress;
        [LinkableUIAsset] public Text Level;
        [LinkableUIAsset] public Text Experience;
        [LinkableUIAsset] public Text ExperienceForNextLevel;
        /// <summary>
        /// SetBackgroundColor gives every image here the same colour.
        /// </summary>
        public Image[] BackgroundImages;

        [Header("Soldier status data")]
        [LinkableUIAsset]
        [Tooltip("Default status for soldier.")]
        public SoldierStatus DefaultStatus;
        [LinkableUIAsset]
        [Tooltip("KIA status for soldier. Human/organic only")]
        public SoldierStatus DeadStatus;
        [LinkableUIAsset]
        [Tooltip("Destroyed status for mechanical (Armadillo, etc...)")]
        public SoldierStatus DestroyedStatus;
        [LinkableUIAsset]
        [Tooltip("Level up stat for soldier.")]
        public SoldierStatus LevelUpStatus;
        [LinkableUIAsset]
        [Tooltip("Injured status for soldier. Human/organic only")]
        public SoldierStatus InjuredStatus;
        [LinkableUIAsset]
        [Tooltip("Damaged status for mechanical (Armadillo, etc...)")]
        public SoldierStatus DamagedStatus;

        public AK.Wwise.Event AppearSound;

        /// <summary>
        /// Set by Initialize. GetSoldierStatus and the Damaged and Injured cases of SetStatus read
        /// it, so Initialize must run first.
        /// </summary>
        public TacticalActor Actor { get; private set; }

        public void SetBackgroundColor(Color color)
        {
            foreach (Image image in BackgroundImages)
            {
                image.color = color;
            }
        }

        public void SetCurrentExperience(int currentExperience, int experienceForNextLevel)
        {
            Experience.text = $"{currentExperience}";
            ExperienceForNextLevel.text = $"{experienceForNextLevel}";
        }

        public void SetCurrentExperienceColor(Color color)
        {
            Experience.color = color;
        }

        public void Initialize(TacticalActor actor)
        {
            Actor = actor;
            ClassIcon.SetClassIcons(actor.ClassViewElementDefs);
            SoldierName.text = actor.DisplayName;
            // Actors without level progression hide level, earned experience and the progress bar,
            // but still get a status.
            if (actor.LevelProgression != null)
            {
                EarnedExperience.gameObject.SetActive(true);
                Level.gameObject.SetActive(true);
                LevelProgress.gameObject.SetActive(true);
                LevelProgression levelProgression = actor.LevelProgression;
                LevelProgress.minValue = 0f;
                // The slider runs from 0 to the experience needed for the next level, so 150 of
                // 300 fills it halfway.
                LevelProgress.maxValue = levelProgression.ExperienceNeededForNextLevel;
                LevelProgress.value = levelProgression.CurrentLevelExperience;
                Level.text = levelProgression.Level.ToString();
                EarnedExperience.text = levelProgression.ExperienceEarned.ToString();
            }
            else
            {
                EarnedExperience.gameObject.SetActive(false);
                Level.gameObject.SetActive(false);
                LevelProgress.gameObject.SetActive(false);
            }
            StatusType soldierStatus = GetSoldierStatus();
            SetStatus(soldierStatus);
        }

        /// <summary>
        /// The checks run in priority order and the first match wins: death, then mind control,
        /// then level-up, then missing health. A soldier who died after levelling up therefore
        /// shows as dead.
        /// </summary>
        public StatusType GetSoldierStatus()
        {
            if (Actor.IsDead)
            {
                // Metallic actors are reported as Destroyed instead of Dead.
                if (Actor.IsMetallic)
                {
                    return StatusType.Destroyed;
                }
                return StatusType.Dead;
            }
            // A mind-controlled soldier is reported as Dead, whether or not it is metallic.
            if (Actor.Status.HasStatus<MindControlStatus>())
            {
                return StatusType.Dead;
            }
            if (Actor.LevelProgression != null)
            {
                LevelProgression levelProgression = Actor.LevelProgression;
                int experienceReference = levelProgression.ExperienceReference;
                // A level-up is found by comparing the level that ExperienceReference maps to with
                // the current level. For example, a reference mapping to level 3 with Level now 4
                // means the soldier levelled up.
                if (levelProgression.Def.GetLevel(experienceReference) < levelProgression.Level)
                {
                    return StatusType.LevelUp;
                }
            }
            // Any health below max counts, even 99 of 100.
            if (Actor.Health.Value < Actor.Health.Max)
            {
                if (Actor.IsMetallic)
                {
                    return StatusType.Damaged;
                }
                return StatusType.Injured;
            }
            return StatusType.Default;
        }

        public void SetStatus(StatusType statusType)
        {
            // A value outside the listed cases leaves the status text as it was.
            switch (statusType)
            {
                case StatusType.Dead:
                    // Dead and Destroyed also hide the earned experience and progress bar that
                    // Initialize may have just shown. The level label stays visible.
                    EarnedExperience.gameObject.SetActive(false);
                    LevelProgress.gameObject.SetActive(false);
                    SetStatus(DeadStatus);
                    break;
                case StatusType.Destroyed:
                    EarnedExperience.gameObject.SetActive(false);
                    LevelProgress.gameObject.SetActive(false);
                    SetStatus(DestroyedStatus);
                    break;
                case StatusType.LevelUp:
                    SetStatus(LevelUpStatus);
                    break;
                case StatusType.Damaged:
                    // The missing health in whole numbers is passed as the format argument, so
                    // IntMax 100 and IntValue 73 give 27.
                    SetStatus(DamagedStatus, Actor.Health.IntMax - Actor.Health.IntValue);
                    break;
                case StatusType.Injured:
                    SetStatus(InjuredStatus, Actor.Health.IntMax - Actor.Health.IntValue);
                    break;
                case StatusType.Default:
                    SetStatus(DefaultStatus);
                    break;
            }
        }

        private void SetStatus(SoldierStatus status)
        {
            Status.text = status.Text.Localize();
            Status.color = status.TextColor;
        }

        /// <summary>
        /// The localized text is used as a composite format string, so placeholders such as {0}
        /// take the given parameters.
        /// </summary>
        private void SetStatus(SoldierStatus status, params object[] textParameters)
        {
            Status.text = string.Format(status.Text.Localize(), textParameters);
            Status.color = status.TextColor;
        }

        /// <summary>
        /// Serializable so each status can be set up in the inspector with a text, a colour and a
        /// sound.
        /// </summary>
        [Serializable]
        public class SoldierStatus
        {
            public LocalizedTextBind Text;
            public Color TextColor;
            public AK.Wwise.Event AppearSound;
        }

        public enum StatusType
        {
            Default,
            Dead,
            Destroyed,
            LevelUp,
            Injured,
            Damaged,
        }
    }
}
