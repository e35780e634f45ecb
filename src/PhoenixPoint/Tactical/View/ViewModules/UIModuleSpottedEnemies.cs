/*
 * Builds a bar of target buttons spread over several rows and raises events when a button is
 * hovered or clicked or when a row is hovered. _targets and _targetElements are kept
 * index-aligned, so a button's ordinal maps back to its actor. SetAllEnemies rebuilds the bar from
 * a sorted target list, placing ability targets first and then the remaining line-of-sight
 * targets. The Add methods append crate or healing elements after the existing ones. Start creates
 * both lists, so it must run before any other method.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Base.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Base.Utils;
using System.Linq;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.View.ViewControllers;

namespace PhoenixPoint.Tactical.View.ViewModules
{
	public class UIModuleSpottedEnemies : UIModuleBehavior
	{
        
		[Header("Linkable objects")]
		[LinkableUIAsset]
		public SpottedTargetsElement SpottedEnemyElementPrefab;

		[LinkableUIAsset]
		public Transform[] TargetsRows;

		[LinkableUIAsset]
		public GameObject LBGamePadButton;

		[LinkableUIAsset]
		public GameObject RBGamePadButton;

		private List<SpottedTargetsElement> _targetElements;

		private List<TacticalActorBase> _targets;

		public event Action<TacticalActorBase, bool> OnEnemyHighlighted;

		public event Action<TacticalActorBase, Button> OnSpottedTargetSelected;

		public event Action<bool> OnSpottedTargetsContainerHovered;

		public TacticalActorBase SelectedTarget { get; private set; }

		/// <summary>
		/// Once the target count passes this, targets are split across further rows.
		/// </summary>
		public int MaxTargetsBeforeSplitting = 14;

		/// <summary>
		/// Rows are sized to at least this many slots, even when fewer targets exist.
		/// </summary>
		public int MinTargetsOnRow = 7;

		public bool IsEmpty
		{
			get
			{
				return _targetElements.Count == 0;
			}
		}

		public void Start()
		{
			// These lists are null until Start runs, and every other member uses them.
			this._targetElements = new List<SpottedTargetsElement>();
			this._targets = new List<TacticalActorBase>();
			Transform[] targetsRows = this.TargetsRows;
			for (int i = 0; i < targetsRows.Length; i++)
			{
				// Removes whatever children the rows hold when the module starts; Unity destroys
				// them at the end of the frame.
				foreach (Transform child in targetsRows[i])
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
			}
		}

        /// <summary>
        /// Clears only the select and highlight subscribers; OnSpottedTargetsContainerHovered keeps
        /// its subscribers.
        /// </summary>
        public void Reset()
		{
			if (this.OnSpottedTargetSelected != null)
			{
				foreach (Delegate handler in this.OnSpottedTargetSelected.GetInvocationList())
				{
					this.OnSpottedTargetSelected -= (Action<TacticalActorBase, Button>)handler;
				}
			}
			if (this.OnEnemyHighlighted != null)
			{
				foreach (Delegate handler in this.OnEnemyHighlighted.GetInvocationList())
				{
					this.OnEnemyHighlighted -= (Action<TacticalActorBase, bool>)handler;
				}
			}
		}

		public void SetAllEnemies(
			IList<TacticalAbilityTarget> allSortedKnownTargets, 
			IEnumerable<TacticalAbilityTarget> abilityTargets = null, 
			TacticalAbilityTarget selectedTarget = null)
		{
			this.ResetTargetButtons();
			// Entries without an actor are skipped here and in both loops below.
			int actorCount = allSortedKnownTargets.Count((TacticalAbilityTarget t) => t.Actor != null);
			// With no actors the bar stays empty from ResetTargetButtons, and SelectedTarget stays
			// null.
			if (actorCount == 0)
			{
				return;
			}
			this.ClearTargets();
			// Creates exactly actorCount elements, and the two loops together fill indexes 0 to
			// actorCount-1.
			this.CreateEnemyObjects(actorCount);
			if (selectedTarget != null)
			{
				this.SelectedTarget = selectedTarget.Actor;
			}
			int i = 0;
			if (abilityTargets != null)
			{
				// Ability targets come first, in the order of allSortedKnownTargets, and the one
				// matching selectedTarget is marked selected.
				using (IEnumerator<TacticalAbilityTarget> enumerator = (from t in allSortedKnownTargets
					where t.Actor != null && abilityTargets.Any((TacticalAbilityTarget at) => at.Actor == t.Actor)
					select t).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						TacticalAbilityTarget tacticalAbilityTarget = enumerator.Current;
						this._targets.Add(tacticalAbilityTarget.Actor);
						bool isSelected = selectedTarget != null && tacticalAbilityTarget.Actor == selectedTarget.Actor;
						this._targetElements[i].SetSpottedEnemyElement(tacticalAbilityTarget.Actor, isSelected);
						i++;
					}
				}
			}
			// The remaining actors follow as line-of-sight elements, with i continuing: for sorted
			// [A,B,C] and ability targets [C], C lands at 0, A at 1 and B at 2.
			foreach (TacticalAbilityTarget losTarget in from t in allSortedKnownTargets
				where t.Actor != null && (abilityTargets == null || !abilityTargets.Any((TacticalAbilityTarget at) => at.Actor == t.Actor))
				select t)
			{
				this._targets.Add(losTarget.Actor);
				this._targetElements[i].SetLosEnemyElement(losTarget.Actor);
				i++;
			}
		}

		public List<SpottedTargetsElement> AddValidTargetObjects(List<TacticalActorBase> targetObjects)
		{
			// The new actors are appended so their indexes line up with the elements added to
			// _targetElements below.
			this._targets = Enumerable.ToList<TacticalActorBase>(Enumerable.Concat<TacticalActorBase>(this._targets, targetObjects));
			List<SpottedTargetsElement> newElements = new List<SpottedTargetsElement>();
			this.DisplayEnemiesInTargetsBar(targetObjects.Count, newElements);
			for (int i = 0; i < newElements.Count; i++)
			{
				SpottedTargetsElement spottedTargetsElement = newElements[i];
				this._targetElements.Add(spottedTargetsElement);
				// Count-1 is this element's index in both _targets and _targetElements.
				this.SetButtonEventHandlers(spottedTargetsElement.gameObject, this._targetElements.Count - 1);
			}
			return newElements;
		}

		public void AddCrateObjects(List<TacticalActorBase> crateObjects)
		{
			// Relies on the returned elements matching crateObjects index by index; each crate
			// must carry a CrateComponent.
			List<SpottedTargetsElement> crateElements = this.AddValidTargetObjects(crateObjects);
			for (int i = 0; i < crateObjects.Count; i++)
			{
				if (crateObjects[i].GetComponent<CrateComponent>().IsOpen())
				{
					crateElements[i].SetOpenedCrateElement();
				}
				else
				{
					crateElements[i].SetClosedCrateElement();
				}
			}
		}

		public void AddHealingObjects(List<TacticalActorBase> environmentsObjects)
		{
			List<SpottedTargetsElement> healingElements = this.AddValidTargetObjects(environmentsObjects);
			for (byte objectIndex = 0; objectIndex < environmentsObjects.Count; objectIndex += 1)
			{
				healingElements[(int)objectIndex].SetHealingTargetElement(environmentsObjects[(int)objectIndex]);
			}
		}

		public void ResetTargetButtons()
		{
			// Handlers are detached while _targetElements still holds the old elements; after the
			// next line they could no longer be reached.
			this.ClearTargets();
			this._targetElements.Clear();
			this.RemoveEnemyIconsFromTargetsBar();
			this.ResetButtonSelection();
			this.SelectedTarget = null;
		}

		public void ResetButtonSelection()
		{
			foreach (SpottedTargetsElement spottedTargetsElement in this._targetElements)
			{
				spottedTargetsElement.ResetSelection();
			}
		}

		/// <summary>
		/// Matched by index through _targets. If no element matches, every button is deselected but
		/// SelectedTarget keeps its old value.
		/// </summary>
		public void SetSelectedTarget(TacticalActorBase selectedEnemy)
		{
			for (int i = 0; i < this._targetElements.Count; i++)
			{
				SpottedTargetsElement spottedTargetsElement = this._targetElements[i];
				if (this._targets[i] == selectedEnemy)
				{
					this.SelectedTarget = selectedEnemy;
					spottedTargetsElement.SetSelectedButton();
				}
				else
				{
					spottedTargetsElement.ResetSelection();
				}
			}
		}

		public void SetReturnFirePredictions(List<TacticalActorBase> returnFirePredictions)
		{
			foreach (TacticalActorBase tacticalActorBase in this._targets)
			{
				if (returnFirePredictions.Contains(tacticalActorBase))
				{
					// IndexOf finds the first occurrence, so a duplicated actor shows the icon
					// only on its first element.
					int targetIndex = this._targets.IndexOf(tacticalActorBase);
					this._targetElements[targetIndex].ShowReturnFireIcon();
				}
			}
		}

		public void ShowGamepadEnemyCycleButtons(bool isShown)
		{
			this.LBGamePadButton.gameObject.SetActive(isShown);
			this.RBGamePadButton.gameObject.SetActive(isShown);
		}

		/// <summary>
		/// Example with 2 rows: 20 targets give usedRows ceil(20/14)=2 and rowSize max(10,7)=10, so
		/// 10 go in each row; 5 targets give one row sized max(5,7)=7, and rowFill is 5.
		/// </summary>
		private void DisplayEnemiesInTargetsBar(int targetsCount, List<SpottedTargetsElement> elements)
		{
			int rowCount = this.TargetsRows.Length;
			int usedRows = Mathf.CeilToInt(targetsCount / (float)MaxTargetsBeforeSplitting);
			usedRows = Mathf.Min(usedRows, rowCount);
			int rowSize = Mathf.Max(Mathf.CeilToInt(targetsCount / (float)usedRows), MinTargetsOnRow);
			int placedCount = 0;
			int rowIndex = 0;
			// If the row cap forces more targets than the rows can hold, rowIndex runs past
			// TargetsRows and indexing throws.
			while (placedCount < targetsCount)
			{
				// The last row gets only what is left over.
				int rowFill = Mathf.Min(rowSize, targetsCount - placedCount);
				UIUtil.EnsureActiveComponentsInContainer<SpottedTargetsElement>(
					this.TargetsRows[rowIndex], 
					this.SpottedEnemyElementPrefab,
					rowFill, 
					elements
				);
				placedCount += rowFill;
				rowIndex++;
			}
		}

		private void RemoveEnemyIconsFromTargetsBar()
		{
			foreach (Transform targetsRow in this.TargetsRows)
			{
				// Asks each row for zero active elements.
				UIUtil.EnsureActiveComponentsInContainer<SpottedTargetsElement>(targetsRow, this.SpottedEnemyElementPrefab, 0);
			}
		}

		private void CreateEnemyObjects(int targetCount)
		{
			this.DisplayEnemiesInTargetsBar(targetCount, this._targetElements);
			for (int i = 0; i < this._targetElements.Count; i++)
			{
				this.SetButtonEventHandlers(this._targetElements[i].gameObject, i);
			}
			// Row hover handlers are attached only here, so they come from SetAllEnemies and not
			// from the Add methods.
			this.SetSpottedTargetContainerEventHandlers();
		}

		private void SetSpottedTargetContainerEventHandlers()
		{
			foreach (Transform row in this.TargetsRows)
			{
				GameObject rowObject = row.gameObject;
				EventTrigger eventTrigger = rowObject.GetComponent<EventTrigger>();
				if (eventTrigger == null)
				{
					eventTrigger = rowObject.AddComponent<EventTrigger>();
				}
				// Existing entries are cleared so repeated builds don't stack handlers.
				eventTrigger.triggers.Clear();
				EventTrigger.Entry entry = new EventTrigger.Entry
				{
					eventID = EventTriggerType.PointerEnter
				};
				entry.callback.AddListener(delegate (BaseEventData ev)
				{
					this.SpottedTargetsContainerHovered(true);
				});
				eventTrigger.triggers.Add(entry);
				entry = new EventTrigger.Entry
				{
					eventID = EventTriggerType.PointerExit
				};
				entry.callback.AddListener(delegate (BaseEventData ev)
				{
					this.SpottedTargetsContainerHovered(false);
				});
				eventTrigger.triggers.Add(entry);
			}
		}

		private void SetButtonEventHandlers(GameObject elementObject, int ordinal)
		{
			// Passing true includes buttons on inactive children.
			Button[] buttons = elementObject.GetComponentsInChildren<Button>(true);
			for (int i = 0; i < buttons.Length; i++)
			{
				Button button = buttons[i];
				// Old listeners are removed first. Each closure captures this iteration's ordinal
				// and button.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(delegate ()
				{
					this.OnClickButton(ordinal, button);
				});
				EventTrigger eventTrigger = button.gameObject.GetComponent<EventTrigger>();
				if (eventTrigger == null)
				{
					eventTrigger = button.gameObject.AddComponent<EventTrigger>();
				}
				eventTrigger.triggers.Clear();
				EventTrigger.Entry entry = new EventTrigger.Entry
				{
					eventID = EventTriggerType.PointerEnter
				};
				entry.callback.AddListener(delegate (BaseEventData ev)
				{
					this.OnHighlightButton(ordinal, true);
				});
				eventTrigger.triggers.Add(entry);
				entry = new EventTrigger.Entry
				{
					eventID = EventTriggerType.PointerExit
				};
				entry.callback.AddListener(delegate (BaseEventData ev)
				{
					this.OnHighlightButton(ordinal, false);
				});
				eventTrigger.triggers.Add(entry);
			}
		}

		private void OnClickButton(int ordinal, Button selectedButton)
		{
			if (this.OnSpottedTargetSelected != null)
			{
				// The ordinal indexes _targets, so the index alignment with _targetElements must
				// hold.
				this.OnSpottedTargetSelected(this._targets[ordinal], selectedButton);
			}
		}

		private void OnHighlightButton(int ordinal, bool enter)
		{
			if (this.OnEnemyHighlighted != null)
			{
				this.OnEnemyHighlighted(this._targets[ordinal], enter);
			}
		}

		private void SpottedTargetsContainerHovered(bool pointerEnter)
		{
			if (this.OnSpottedTargetsContainerHovered != null)
			{
				this.OnSpottedTargetsContainerHovered(pointerEnter);
			}
		}

		/// <summary>
		/// Empties _targets and detaches button handlers, but leaves _targetElements for the caller
		/// to clear.
		/// </summary>
		private void ClearTargets()
		{
			this._targets.Clear();
			this.RemoveButtonEventHandlers();
		}

		private void RemoveButtonEventHandlers()
		{
			foreach (SpottedTargetsElement spottedTargetsElement in this._targetElements)
			{
				Button[] buttons = spottedTargetsElement.gameObject.GetComponentsInChildren<Button>(true);
				for (int i = 0; i < buttons.Length; i++)
				{
					Button button = buttons[i];
					button.onClick.RemoveAllListeners();
					EventTrigger eventTrigger = button.GetComponent<EventTrigger>();
					if (!(eventTrigger == null))
					{
						eventTrigger.triggers.Clear();
					}
				}
			}
		}
	}
}
