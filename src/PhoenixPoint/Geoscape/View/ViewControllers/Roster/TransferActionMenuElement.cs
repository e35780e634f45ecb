/*
 * One entry of the transfer menu, for a single destination container. Init labels the entry and
 * enables its Button only when the moving character fits. TransferCharacter hands TargetContainer
 * to the TransferToContainer callback that the menu sets. Uninit clears both, so a hidden entry
 * kept for reuse holds no old target.
 */
using System;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Roster
{
	public class TransferActionMenuElement : MonoBehaviour
	{
		public IGeoCharacterContainer TargetContainer { get; private set; }

		public Action<IGeoCharacterContainer> TransferToContainer { get; set; }

		public void Init(IGeoCharacterContainer targetContainer, GeoRosterItem targetItem)
		{
			this.TargetContainer = targetContainer;
			this.ContainerTextLabel.text = targetContainer.Name;
			bool canTransfer = true;
			// Unlimited containers, with MaxCharacterSpace equal to int.MaxValue, always pass this
			// check. Limited ones need free space at least equal to the class Volume: max 8 with 6
			// occupied leaves 2, enough for Volume 2 but not 3.
			if (targetContainer.MaxCharacterSpace < int.MaxValue)
			{
				this.ContainerTextLabel.text += string.Format(" [{0}/{1}]", targetContainer.CurrentOccupiedSpace, targetContainer.MaxCharacterSpace);
				if (targetContainer.MaxCharacterSpace - targetContainer.CurrentOccupiedSpace >= targetItem.Character.ClassDef.Volume)
				{
					canTransfer = true;
				}
				else
				{
					canTransfer = false;
				}
			}
			this.ErrorTooltip.gameObject.SetActive(false);
			// targetItem must have a Character. When that character has Volume 3 and the target is
			// limited, any occupant of equal volume shows the vehicle error tooltip and blocks the
			// transfer, whatever the free space.
			if (targetItem.Character.ClassDef.Volume == 3 && targetContainer.MaxCharacterSpace < int.MaxValue)
			{
				foreach (GeoCharacter occupant in targetContainer.GetAllCharacters())
				{
					if (occupant.ClassDef.Volume == targetItem.Character.ClassDef.Volume)
					{
						this.ErrorTooltip.TipKey = this.VehicleErrorTextBind;
						this.ErrorTooltip.gameObject.SetActive(true);
						canTransfer = false;
					}
				}
			}
			this.Button.interactable = canTransfer;
		}

		public void TransferCharacter()
		{
			Action<IGeoCharacterContainer> transferToContainer = this.TransferToContainer;
			if (transferToContainer == null)
			{
				return;
			}
			transferToContainer(this.TargetContainer);
		}

		public void Uninit()
		{
			this.TransferToContainer = null;
			this.TargetContainer = null;
		}

		public Button Button;

		public Text ContainerTextLabel;

		public UITooltipText ErrorTooltip;

		public LocalizedTextBind VehicleErrorTextBind;
	}
}
