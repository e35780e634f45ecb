/*
 * Two Unity components for geoscape modal views. A mission button shows a mission's localized type
 * name and, on click, passes its stored mission to any MissionSelected listener. An outcome panel
 * starts inactive; when its modal shows, it loads faction rewards from the modal's data, activates
 * itself and posts its sound, once per show until hidden.
 */
using System;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
    public class HavenInfiltrateMissionButton : MonoBehaviour
    {
        private void Awake()
        {
            // Clicks before SetMissionButton pass a null mission to listeners.
            base.GetComponent<PhoenixGeneralButton>().PointerClicked += this.OnMissionSelected;
        }

        public void SetMissionButton(GeoMission mission)
        {
            this._mission = mission;
            this.MissionNameText.text = this._mission.MissionDef.TypeName.Localize(null);
            base.gameObject.SetActive(true);
        }

        public void Hide()
        {
            // Only hides the button; the last mission stays stored.
            base.gameObject.SetActive(false);
        }

        private void OnMissionSelected()
        {
            // The delegate is copied to a local so the null check and the call use the same value.
            Action<GeoMission> missionSelected = this.MissionSelected;
            if (missionSelected == null)
            {
                return;
            }
            missionSelected(this._mission);
        }

        public Action<GeoMission> MissionSelected;

        public Text MissionNameText;

        private GeoMission _mission;
    }
}

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
    public class PhoenixBaseOutcomeVariant : MonoBehaviour, IModalHandler
    {
        private void Awake()
        {
            // Starts hidden; only the show path activates it.
            base.gameObject.SetActive(false);
        }

        private void ModalShowHandler()
        {
            // Repeated show events are ignored until ModalHideHandler clears the flag.
            if (this._shown)
            {
                return;
            }
            this._shown = true;
            // Data of any other type, or null, leaves the rewards view unchanged.
            GeoFactionReward geoFactionReward = this._modal.Data as GeoFactionReward;
            if (geoFactionReward != null)
            {
                this.Rewards.SetReward(geoFactionReward);
            }
            if (!base.gameObject.activeSelf)
            {
                base.gameObject.SetActive(true);
            }
            if (this.ShowSound.IsValid())
            {
                this.ShowSound.Post(base.gameObject);
            }
        }

        public void OnDisable()
        {
            // Keeps the object inactive after any disable, so the next show must activate it
            // again.
            base.gameObject.SetActive(false);
        }

        public void ModalShowHandler(UIModal modal)
        {
            // The first modal given is kept; later calls subscribe on that same modal.
            if (this._modal == null)
            {
                this._modal = modal;
            }
            this._modal.OnModalShow += this.ModalShowHandler;
            this._modal.OnModalHide += this.ModalHideHandler;
            this.ModalShowHandler();
        }

        public void ModalHideHandler()
        {
            this._shown = false;
        }

        public RewardsController Rewards;

        [Header("Sounds")]
        public AK.Wwise.Event ShowSound;

        private bool _shown;

        private UIModal _modal;

        private GeoFactionReward _reward;
    }
}
