/*
 * Keeps a progress mesh's shader in step with an updateable mission. SetMission subscribes to the
 * mission's update event and paints the attacker and defender faction colours. Each later update
 * rewrites the shader's _Progress value from MissionProgress. Awake caches the renderer from the
 * Progress object, and OnDestroy unsubscribes so the mission no longer calls into a destroyed
 * marker.
 */
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoUpdatedableMissionVisualsController : MonoBehaviour
    {
        public GameObject Progress;

        private MeshRenderer _progressRenderer;
        private GeoUpdateableMission _mission;
        public GeoUpdateableMission Mission => _mission;

        public void Awake()
        {
            // If no mission is set yet, the RefreshVisuals call returns early. SetMission needs
            // this renderer, so Awake must have run before it.
            _progressRenderer = Progress.GetComponent<MeshRenderer>();
            RefreshVisuals();
        }

        public void SetMission(GeoUpdateableMission mission)
        {
            // Removes the handler from the previous mission, so a replaced mission no longer
            // drives this marker.
            if (_mission != null)
            {
                _mission.OnMissionUpdated -= havenDefense_OnMissionUpdated;
            }

            _mission = mission;
            _mission.OnMissionUpdated += havenDefense_OnMissionUpdated;

            // The attacker is looked up on the level by its faction reference, and the defender is
            // the site's current owner. Their colours go to _SecondColor and _FirstColor
            // respectively.
            var attackerFaction = mission.Site.GeoLevel.GetFaction(_mission.AttackerFaction, false);
            var defenderFaction = mission.Site.Owner;

            _progressRenderer.material.SetColor("_SecondColor", attackerFaction.Def.FactionColor);
            _progressRenderer.material.SetColor("_FirstColor", defenderFaction.Def.FactionColor);
            RefreshVisuals();
        }

        private void RefreshVisuals()
        {
            // Guards calls made before Awake has cached the renderer, or before any mission is
            // set.
            if (!_progressRenderer || _mission == null)
            {
                return;
            }

            _progressRenderer.material.SetFloat("_Progress", _mission.MissionProgress);
        }

        public void OnDestroy()
        {
            if (_mission != null)
            {
                _mission.OnMissionUpdated -= havenDefense_OnMissionUpdated;
                _mission = null;
            }
        }

        private void havenDefense_OnMissionUpdated(GeoUpdateableMission mission)
        {
            RefreshVisuals();
        }
    }
}
