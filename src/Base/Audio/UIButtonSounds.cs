/*
 * Plays Eventus sounds for a parent Button or Toggle. Clicks come through the control's own
 * onClick or onValueChanged. Hover enter/exit and clicks on a non-interactable control come
 * through EventTrigger entries. Awake finds the control, ensures it has an EventTrigger and builds
 * the entries once. OnEnable and OnDisable add and remove those entries and the click listener, so
 * sounds follow this component's enabled state. The enabled or disabled variant of a sound is
 * chosen from interactable at the moment of the event.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Eventus;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BaseEventData = UnityEngine.EventSystems.BaseEventData;

namespace Base.Audio
{
	public class UIButtonSounds : MonoBehaviour, IValidated
	{
		[Header("Enabled")]
		public BaseEventDef Click;

		public BaseEventDef Enter;

		public BaseEventDef Exit;

		[Header("Disabled")]
		public BaseEventDef ClickDisabled;

		public BaseEventDef EnterDisabled;

		public BaseEventDef ExitDisabled;

		/// <summary>
		/// Built once in Awake; OnDisable removes exactly these instances from the shared trigger
		/// list, so other entries on the EventTrigger stay untouched.
		/// </summary>
		private readonly List<global::UnityEngine.EventSystems.EventTrigger.Entry> _triggers = new List<global::UnityEngine.EventSystems.EventTrigger.Entry>(4);

		private Selectable _selectable;

		private EventTrigger _eventTrigger;

		/// <summary>
		/// Frame of the last sound, used only to warn about two UI sounds in one frame.
		/// </summary>
		private int _lastFramePlayed;

		private void Awake()
		{
			// Searches this object first, then its ancestors.
			this._selectable = base.GetComponentInParent<Selectable>();
			if (this._selectable == null)
			{
				return;
			}
			if (!(this._selectable is Button) && !(this._selectable is Toggle))
			{
				// A null selectable turns OnEnable and OnDisable into no-ops for unsupported
				// controls.
				this._selectable = null;
				return;
			}
			this._eventTrigger = this._selectable.gameObject.GetComponent<EventTrigger>();
			if (this._eventTrigger == null)
			{
				this._eventTrigger = this._selectable.gameObject.AddComponent<EventTrigger>();
			}
			// If the control is disabled at Awake, no trigger entries are ever built; only the
			// click listener can still be wired.
			if (!this._selectable.enabled)
			{
				return;
			}
			// Routed through EventTrigger because a Button raises onClick only while interactable;
			// the handler then plays only when it is not.
			if (this.ClickDisabled)
			{
				global::UnityEngine.EventSystems.EventTrigger.Entry clickEntry = new global::UnityEngine.EventSystems.EventTrigger.Entry();
				clickEntry.eventID = EventTriggerType.PointerClick;
				clickEntry.callback.AddListener(delegate(BaseEventData eventData)
				{
					this.OnPointerClickDisabled();
				});
				this._triggers.Add(clickEntry);
			}
			// One entry serves both variants, chosen at event time.
			if (this.Enter || this.EnterDisabled)
			{
				global::UnityEngine.EventSystems.EventTrigger.Entry enterEntry = new global::UnityEngine.EventSystems.EventTrigger.Entry();
				enterEntry.eventID = EventTriggerType.PointerEnter;
				enterEntry.callback.AddListener(delegate(BaseEventData eventData)
				{
					this.OnPointerEnter();
				});
				this._triggers.Add(enterEntry);
			}
			if (this.Exit || this.ExitDisabled)
			{
				global::UnityEngine.EventSystems.EventTrigger.Entry exitEntry = new global::UnityEngine.EventSystems.EventTrigger.Entry();
				exitEntry.eventID = EventTriggerType.PointerExit;
				exitEntry.callback.AddListener(delegate(BaseEventData eventData)
				{
					this.OnPointerExit();
				});
				this._triggers.Add(exitEntry);
			}
		}

		private void OnEnable()
		{
			if (this._selectable == null)
			{
				return;
			}
			// The click listener is wired only when a Click sound exists.
			if (this.Click)
			{
				this.WireEvents();
			}
			// Appended on every enable and removed again on every disable, so entries are never
			// duplicated.
			this._eventTrigger.triggers.AddRange(this._triggers);
		}

		private void WireEvents()
		{
			if (this._selectable is Button)
			{
				(this._selectable as Button).onClick.AddListener(new UnityAction(this.OnPointerClick));
				return;
			}
			if (this._selectable is Toggle)
			{
				(this._selectable as Toggle).onValueChanged.AddListener(new UnityAction<bool>(this.OnToggleClick));
			}
		}

		private void UnwireEvents()
		{
			// RemoveListener matches on target and method, so a fresh delegate removes the one
			// added in WireEvents.
			if (this._selectable is Button)
			{
				(this._selectable as Button).onClick.RemoveListener(new UnityAction(this.OnPointerClick));
				return;
			}
			if (this._selectable is Toggle)
			{
				(this._selectable as Toggle).onValueChanged.RemoveListener(new UnityAction<bool>(this.OnToggleClick));
			}
		}

		private void OnDisable()
		{
			if (this._selectable == null)
			{
				return;
			}
			if (this.Click)
			{
				this.UnwireEvents();
			}
			this._eventTrigger.triggers.RemoveAll((global::UnityEngine.EventSystems.EventTrigger.Entry t) => this._triggers.Contains(t));
		}

		public void OnPointerClick()
		{
			this.PlaySound(this.Click);
		}

		/// <summary>
		/// onValueChanged fires on every change, on or off, including changes set from code, so
		/// each one plays Click.
		/// </summary>
		public void OnToggleClick(bool active)
		{
			this.PlaySound(this.Click);
		}

		/// <summary>
		/// PointerClick also fires on an interactable control, where onClick already plays Click,
		/// hence the check.
		/// </summary>
		public void OnPointerClickDisabled()
		{
			if (!this._selectable.interactable)
			{
				this.PlaySound(this.ClickDisabled);
			}
		}

		public void OnPointerEnter()
		{
			this.PlaySound(this._selectable.interactable ? this.Enter : this.EnterDisabled);
		}

		public void OnPointerExit()
		{
			this.PlaySound(this._selectable.interactable ? this.Exit : this.ExitDisabled);
		}

		public void PlaySound(BaseEventDef eventDef)
		{
			// Disabled components stay silent even if a listener is still attached.
			if (!base.enabled)
			{
				return;
			}
			if (eventDef == null)
			{
				return;
			}
			EventusManager eventusManager = GameUtl.Game()?.GetComponent<EventusManager>();
			if ((object)eventusManager != null)
			{
				// The sound plays with this component as context; nothing happens when there is no
				// game.
				eventusManager.PlayEventDirect(eventDef, this);
			}
			// A second sound in the same frame still plays; it is only reported with a warning.
			if (this._lastFramePlayed == Time.frameCount)
			{
				Debug.LogWarning(string.Concat(new string[]
				{
					"UI sound played for the second time in a frame on ",
					base.name,
					" (",
					eventDef.name,
					")"
				}), this);
				return;
			}
			this._lastFramePlayed = Time.frameCount;
		}

		/// <summary>
		/// A null def is accepted; a def without audio event data is logged.
		/// </summary>
		private void Validate(BaseEventDef eventDef)
		{
			if (eventDef == null)
			{
				return;
			}
			if (eventDef.GetEventDataHandler<AudioEventData>() == null)
			{
				Debug.LogError(string.Concat(new string[]
				{
					"No audio event data for ",
					base.name,
					" in ",
					eventDef.name
				}), this);
			}
		}
	}
}
