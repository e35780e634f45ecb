/*
 * Builds the context menu that lists where a roster row's character can be moved. Init must supply
 * the full container list before Show is called. Show keeps the containers other than the row's
 * own that allow a transfer from it, reuses TransferActionMenuElement children, creates more from
 * the prefab when needed, and binds each to LocationTransferHandler. Picking an entry raises
 * TransferInitiated with source and destination; CloseMenu then deactivates the menu and raises
 * OnMenuClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Roster
{
	public class GeoRosterTransferActionMenu : MonoBehaviour
	{
		public event GeoRosterTransferActionMenu.MenuClosedHandler OnMenuClosed;

		public void Init(List<IGeoCharacterContainer> allContainers)
		{
			this._allContainers = allContainers;
		}

		/// <summary>
		/// Without includeInactive, only active elements are found, and those are exactly the ones
		/// to switch off. The menu's own GameObject stays active.
		/// </summary>
		public void Hide()
		{
			foreach (GameObject staticItem in this.StaticItems)
			{
				staticItem.SetActive(false);
			}
			foreach (TransferActionMenuElement element in base.GetComponentsInChildren<TransferActionMenuElement>())
			{
				element.gameObject.SetActive(false);
			}
		}

		public void Show(GeoRosterItem targetItem)
		{
			foreach (GameObject staticItem in this.StaticItems)
			{
				staticItem.SetActive(true);
			}
			this._targetItem = targetItem;
			// The query is lazy, so Count and every ElementAt below re-run it against
			// _allContainers.
			IEnumerable<IGeoCharacterContainer> targetContainers = from c in this._allContainers
			where c != targetItem.Container && c.CanTransferBetweenContainer(targetItem.Container)
			select c;
			List<TransferActionMenuElement> elements = base.GetComponentsInChildren<TransferActionMenuElement>(true).ToList<TransferActionMenuElement>();
			int targetCount = targetContainers.Count<IGeoCharacterContainer>();
			// A positive value means more targets than elements: 4 targets and 2 elements create 2
			// new instances. A negative value means surplus elements, which are cleared and
			// hidden.
			int missingElements = targetCount - elements.Count<TransferActionMenuElement>();
			int siblingIndex = this.InsertBefore.transform.GetSiblingIndex();
			if (missingElements > 0)
			{
				for (int i = 0; i < missingElements; i++)
				{
					TransferActionMenuElement newElement = UnityEngine.Object.Instantiate<TransferActionMenuElement>(this.LocationTransferPrefab, base.transform);
					// siblingIndex is read once before the loop, so every new element is moved to
					// the same index measured from InsertBefore's original position.
					newElement.transform.SetSiblingIndex(siblingIndex - 1);
					elements.Add(newElement);
				}
			}
			else if (missingElements < 0)
			{
				for (int j = targetCount; j < elements.Count<TransferActionMenuElement>(); j++)
				{
					TransferActionMenuElement unusedElement = elements[j];
					unusedElement.Uninit();
					unusedElement.TransferToContainer = null;
					unusedElement.gameObject.SetActive(false);
				}
			}
			for (int k = 0; k < targetCount; k++)
			{
				TransferActionMenuElement element = elements[k];
				IGeoCharacterContainer targetContainer = targetContainers.ElementAt(k);
				element.Init(targetContainer, this._targetItem);
				element.TransferToContainer = new Action<IGeoCharacterContainer>(this.LocationTransferHandler);
				element.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// The source is the row's Container at the moment of the click.
		/// </summary>
		private void LocationTransferHandler(IGeoCharacterContainer targetContainer)
		{
			Action<IGeoCharacterContainer, IGeoCharacterContainer> transferInitiated = this.TransferInitiated;
			if (transferInitiated != null)
			{
				transferInitiated(this._targetItem.Container, targetContainer);
			}
			this.CloseMenu();
		}

		public void CloseMenu()
		{
			base.gameObject.SetActive(false);
			GeoRosterTransferActionMenu.MenuClosedHandler onMenuClosed = this.OnMenuClosed;
			if (onMenuClosed == null)
			{
				return;
			}
			onMenuClosed();
		}

		[LinkableUIAsset]
		public TransferActionMenuElement LocationTransferPrefab;

		[LinkableUIAsset]
		public GameObject InsertBefore;

		[LinkableUIAsset]
		public GameObject[] StaticItems;

		public Action<IGeoCharacterContainer, IGeoCharacterContainer> TransferInitiated;

		private GeoRosterItem _targetItem;

		private List<IGeoCharacterContainer> _allContainers;

		public delegate void MenuClosedHandler();
	}
}
