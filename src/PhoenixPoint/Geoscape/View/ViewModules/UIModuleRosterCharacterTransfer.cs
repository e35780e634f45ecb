/*
 * Shows the character container in use and the other containers that characters can be moved to.
 * Awake gathers a fixed pool of slots from the group's children and subscribes to each slot's
 * transfer request. SetTransferContainers fills that pool for a given container, and
 * CheckTransferAvailabilityForCurrentCharacter then enables only the slots with enough free space.
 * A slot's request is passed on through InitiateTransferBetweenContainers with the current
 * container as the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleRosterCharacterTransfer : UIModuleBehavior
    {
        /// <summary>
        /// Set from outside the module. It receives the source container first and the destination
        /// second, and nothing happens when it is null.
        /// </summary>
        public Action<IGeoCharacterContainer, IGeoCharacterContainer> InitiateTransferBetweenContainers;

        [Header("Linkable objects")]
        [LinkableUIAsset]
        public RosterTransferContainerElement CurrentContainer;
        [LinkableUIAsset]
        public GameObject AvailableTransferContainersGroup;
        [LinkableUIAsset]
        public Image TransferIcon;
        public List<RosterTransferContainerElement> AvailableTransferContainers;
        [LinkableUIAsset]
        public Text LocationStateText;
        [LinkableUIAsset]
        public LocalizedTextBind TransferTextKey;
        [LinkableUIAsset]
        public LocalizedTextBind LocationTextKey;

        /// <summary>
        /// Every direct child of the group must carry a RosterTransferContainerElement, and the
        /// pool size set here never changes.
        /// </summary>
        private void Awake()
        {
            this.AvailableTransferContainers = new List<RosterTransferContainerElement>();
            foreach (var item in AvailableTransferContainersGroup.transform)
            {                
                RosterTransferContainerElement t = ((Transform)item).GetComponent<RosterTransferContainerElement>();
                t.InitiateTransfer += this.OnInitiateTransfer;
                this.AvailableTransferContainers.Add(t);
            }
        }

        /// <summary>
        /// The current container is shown with no partner container. The accessible list excludes
        /// it and keeps only containers that allow transfer with it, and one pooled slot is filled
        /// per accessible container, so the pool must be at least that large.
        /// </summary>
        public void SetTransferContainers(IGeoCharacterContainer currentContainer, List<IGeoCharacterContainer> allContainers)
        {
            CurrentContainer.SetTransferContainer(currentContainer, null, currentContainer.MaxCharacterSpace, currentContainer.CurrentOccupiedSpace);
            foreach (var item in AvailableTransferContainers)
            {
                item.gameObject.SetActive(false);
            }
            var accessibleContainers = allContainers
                .Where(c => c != currentContainer && c.CanTransferBetweenContainer(currentContainer))
                .ToList();
            // With no container to transfer to, the icon is hidden and the location text is shown
            // instead of the transfer text.
            if (accessibleContainers.Count == 0)
            {
                TransferIcon.gameObject.SetActive(false);                
                LocationStateText.text = this.LocationTextKey.Localize(null);
            }
            else
            {
                TransferIcon.gameObject.SetActive(true);
                LocationStateText.text = this.TransferTextKey.Localize(null);
            }

            for (int i = 0; i < accessibleContainers.Count(); i++)
            {
                this.AvailableTransferContainers[i].gameObject.SetActive(true);
                
                IGeoCharacterContainer container = accessibleContainers[i];
                this.AvailableTransferContainers[i].SetTransferContainer(container, currentContainer, container.MaxCharacterSpace, container.CurrentOccupiedSpace);
            }
        }

        public void ClearModule()
        {            
            this.TransferIcon.gameObject.SetActive(false);
            foreach (var item in AvailableTransferContainers)
            {
                item.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hidden slots are skipped. Free space is MaxCharacterSpace minus CurrentOccupiedSpace:
        /// with a maximum of 8 and 6 occupied, a volume of 2 leaves the button interactable and a
        /// volume of 3 disables it.
        /// </summary>
        public void CheckTransferAvailabilityForCurrentCharacter(int characterVolume)
        {
            foreach (var item in AvailableTransferContainers)
            {
                if (!item.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (item.Container.MaxCharacterSpace - item.Container.CurrentOccupiedSpace >= characterVolume)
                {
                    item.ContainerButton.SetInteractable(true);
                }
                else
                {
                    item.ContainerButton.SetInteractable(false);
                }
            }
        }

        /// <summary>
        /// Forwards the request with the container shown in CurrentContainer as the source, not one
        /// stored separately.
        /// </summary>
        private void OnInitiateTransfer(IGeoCharacterContainer destinationContainer)
        {
            this.InitiateTransferBetweenContainers?.Invoke(this.CurrentContainer.Container, destinationContainer);
        }
    }
}
