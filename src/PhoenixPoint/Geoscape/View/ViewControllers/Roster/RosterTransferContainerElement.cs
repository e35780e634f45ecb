/*
 * Button for one possible transfer destination. SetTransferContainer stores the container, shows
 * its image, and makes the button interactable only when a current container is given. It displays
 * an infinity icon when maxSpace equals int.MaxValue, and otherwise a "(current/max)" count such
 * as "(3/8)". A click passes Container to InitiateTransfer, if that is set.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Roster
{
	public class RosterTransferContainerElement : MonoBehaviour
	{
		/// <summary>
		/// ContainerButton is used without a null check, so it must be assigned on the prefab.
		/// </summary>
		private void Awake()
		{
			this.ContainerButton.PointerClicked += this.OnContainerButtonPointerClicked;
		}

		public void SetTransferContainer(IGeoCharacterContainer transferContainer, IGeoCharacterContainer currentContainer, int maxSpace, int currentSpace)
		{
			this.Container = transferContainer;
			this.Visuals.Icon.sprite = transferContainer.Image;
			if (currentContainer == null)
			{
				this.ContainerButton.SetInteractable(false);
			}
			else
			{
				this.ContainerButton.SetInteractable(true);
			}
			this.ContainerButton.ResetButtonAnimations();
			if (maxSpace == 2147483647)
			{
				this.InfinitySpace.gameObject.SetActive(true);
				this.ContainerSpaceText.gameObject.SetActive(false);
			}
			else
			{
				this.InfinitySpace.gameObject.SetActive(false);
				this.ContainerSpaceText.gameObject.SetActive(true);
			}
			// The text is filled even when it is hidden for unlimited space.
			this.ContainerSpaceText.text = string.Format("({0}/{1})", currentSpace, maxSpace);
		}

		private void OnContainerButtonPointerClicked()
		{
			Action<IGeoCharacterContainer> initiateTransfer = this.InitiateTransfer;
			if (initiateTransfer == null)
			{
				return;
			}
			initiateTransfer(this.Container);
		}

		public Action<IGeoCharacterContainer> InitiateTransfer;

		public PhoenixGeneralButton ContainerButton;

		public UIButtonIconController Visuals;

		public Image InfinitySpace;

		public Text ContainerSpaceText;

		public IGeoCharacterContainer Container;
	}
}
