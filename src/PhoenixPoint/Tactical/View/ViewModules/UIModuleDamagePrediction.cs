/*
 * Shows the return-fire part of a tactical damage preview, listing each actor expected to return
 * fire with its chance as a whole percentage. Awake binds the three panel objects.
 * SetDamagePredictionInfoPanels first hides every panel, then reopens only the return-fire one
 * when there are entries and rebuilds its rows from the prefab.
 */
using Base.UI;
using Base.Utils;
using PhoenixPoint.Tactical.Entities;
using System.Collections.Generic;
using PhoenixPoint.Tactical.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewModules
{
    public class UIModuleDamagePrediction : UIModuleBehavior
    {
        public GameObject ReturnFireEntryElementPrefab;
        public GameObject RetunFireEntriesGroup;
        
        [Bind] private GameObject _returnFirePanel;
        [Bind] private GameObject _hitChancePanel;
        [Bind] private GameObject _grenadeHitPanel;
        
        public void Awake()
        {
            Binder.BindFields(this);
        }

        public void HideModule()
        {
            _returnFirePanel.SetActive(false);
            _hitChancePanel.SetActive(false);
            _grenadeHitPanel.SetActive(false);
        }

        public void SetDamagePredictionInfoPanels(Dictionary<TacticalActor, float> returnFireActors)
        {
            HideModule();
            
            if (returnFireActors.Count > 0)
            {
                _returnFirePanel.SetActive(true);
                SetReturnFirePanel(returnFireActors);
            }
            
        }

        private void SetReturnFirePanel(Dictionary<TacticalActor, float> returnFireActors)
        {
            foreach (Transform transform in RetunFireEntriesGroup.transform)
            {
                // Old rows are destroyed before new ones are added. Unity's Destroy takes effect
                // at the end of the frame, so removing them while iterating the transform does not
                // skip any children.
                Destroy(transform.gameObject); 
            }

            foreach (var actorReturnFireValue in returnFireActors)
            {
                var entry = Instantiate(ReturnFireEntryElementPrefab,RetunFireEntriesGroup.transform);
                var panelElement = entry.GetComponent<ReturnFirePanelElement>();

                // Converts the fraction to a percentage, so 0.456 shows as 46.
                var returnFireChance = Mathf.RoundToInt(actorReturnFireValue.Value * 100);
                var unitName = actorReturnFireValue.Key.DisplayName;
                
                panelElement.SetReturnFireElement(unitName,returnFireChance);
            }
        }
    }
}
