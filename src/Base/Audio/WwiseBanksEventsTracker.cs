/*
 * Tracks which GameObjects use each Wwise sound bank. A bank is loaded for its first user and
 * queued for unload when its last user is destroyed. Update performs the queued unloads, so a
 * registration in the meantime cancels them. The tracker also keeps per-object sets of events to
 * post at start and at end. It also holds GamestateSound objects waiting for InitGameStateSounds.
 * OnSoundObjectDestroyed removes an object from all of these.
 */
using System.Collections;
using System.Collections.Generic;
using AK.Wwise;
using Base.Core;
using PhoenixPoint.Common.Levels;
using UnityEngine;

namespace Base.Audio
{
	public class WwiseBanksEventsTracker
	{
		private Dictionary<AK.Wwise.Bank, HashSet<GameObject>> _loadedSoundBanks = new Dictionary<AK.Wwise.Bank, HashSet<GameObject>>();

		/// <summary>
		/// Banks with no users left. They stay in _loadedSoundBanks until Update unloads them.
		/// </summary>
		private HashSet<AK.Wwise.Bank> _soundBanksToUnload = new HashSet<AK.Wwise.Bank>();

		private Dictionary<GameObject, HashSet<AK.Wwise.Event>> _eventsOnPlayingStart = new Dictionary<GameObject, HashSet<AK.Wwise.Event>>();

		private Dictionary<GameObject, HashSet<AK.Wwise.Event>> _eventsOnPlayEnd = new Dictionary<GameObject, HashSet<AK.Wwise.Event>>();

		private HashSet<GamestateSound> _stateSoundsNeedingInit = new HashSet<GamestateSound>();

		public void RegisterGameStateSoundForInit(GamestateSound itemToInit)
		{
			this._stateSoundsNeedingInit.Add(itemToInit);
		}

		public void RegisterBankForLoad(AK.Wwise.Bank bank, GameObject user, AkCallbackManager.BankCallback asyncCallback = null)
		{
			if (bank == null || !bank.IsValid())
			{
				Debug.LogError("Null or invalid sound bank load request!", user);
				return;
			}
			// Cancels a pending unload; the bank is still loaded, so only the user is added.
			// Example: the last user is destroyed and a new one registers before Update, so the
			// bank is never reloaded.
			if (this._soundBanksToUnload.Contains(bank))
			{
				this._soundBanksToUnload.Remove(bank);
			}
			else if (!this._loadedSoundBanks.ContainsKey(bank))
			{
				// Loads synchronously unless a callback is given; the bank counts as loaded at
				// once either way.
				if (asyncCallback == null)
				{
					bank.Load(false, false);
				}
				else
				{
					bank.LoadAsync(asyncCallback);
				}
				this._loadedSoundBanks.Add(bank, new HashSet<GameObject>());
			}
			if (!this._loadedSoundBanks[bank].Contains(user))
			{
				this._loadedSoundBanks[bank].Add(user);
			}
		}

		/// <summary>
		/// Also true for banks queued for unload and for async loads that have not finished.
		/// </summary>
		public bool IsBankLoaded(AK.Wwise.Bank bank)
		{
			return this._loadedSoundBanks.ContainsKey(bank);
		}

		public void RegisterEventOnStart(AK.Wwise.Event eventOnStart, GameObject sender)
		{
			if (eventOnStart == null || !eventOnStart.IsValid())
			{
				Debug.LogError("Null or invalid sound event sent on start!", sender);
				return;
			}
			if (!this._eventsOnPlayingStart.ContainsKey(sender))
			{
				this._eventsOnPlayingStart.Add(sender, new HashSet<AK.Wwise.Event>());
			}
			if (this._eventsOnPlayingStart[sender].Contains(eventOnStart))
			{
				return;
			}
			this._eventsOnPlayingStart[sender].Add(eventOnStart);
		}

		public void RegisterEventOnUnload(AK.Wwise.Event eventOnUnload, GameObject sender)
		{
			if (eventOnUnload == null || !eventOnUnload.IsValid())
			{
				Debug.LogError("Null or invalid sound event sent on unload!", sender);
				return;
			}
			if (!this._eventsOnPlayEnd.ContainsKey(sender))
			{
				this._eventsOnPlayEnd.Add(sender, new HashSet<AK.Wwise.Event>());
			}
			if (this._eventsOnPlayEnd[sender].Contains(eventOnUnload))
			{
				return;
			}
			this._eventsOnPlayEnd[sender].Add(eventOnUnload);
		}

		/// <summary>
		/// The sets are not cleared, so calling this again posts the same events again.
		/// </summary>
		public void PlayEndEvents()
		{
			foreach (KeyValuePair<GameObject, HashSet<AK.Wwise.Event>> keyValuePair in this._eventsOnPlayEnd)
			{
				foreach (AK.Wwise.Event @event in keyValuePair.Value)
				{
					@event.Post(keyValuePair.Key);
				}
			}
		}

		public void PlayStartEvents()
		{
			foreach (KeyValuePair<GameObject, HashSet<AK.Wwise.Event>> keyValuePair in this._eventsOnPlayingStart)
			{
				foreach (AK.Wwise.Event @event in keyValuePair.Value)
				{
					@event.Post(keyValuePair.Key);
				}
			}
		}

		public IEnumerator<NextUpdate> InitGameStateSounds()
		{
			// Iterates a copy because objects can be registered or destroyed while the loop
			// yields.
			List<GamestateSound> soundsToInit = new List<GamestateSound>(this._stateSoundsNeedingInit);
			foreach (GamestateSound gamestateSound in soundsToInit)
			{
				// Skips sounds removed meanwhile by OnSoundObjectDestroyed.
				if (!this._stateSoundsNeedingInit.Contains(gamestateSound))
				{
					continue;
				}
				// Each Init coroutine finishes before the next one starts.
				yield return Timing.Current.Call(gamestateSound.Init(), null);
			}
			// Removes only the snapshot, so sounds registered during the run wait for the next
			// call.
			this._stateSoundsNeedingInit.ExceptWith(soundsToInit);
			yield break;
		}

		public void OnSoundObjectDestroyed(GameObject sender)
		{
			foreach (KeyValuePair<AK.Wwise.Bank, HashSet<GameObject>> keyValuePair in this._loadedSoundBanks)
			{
				if (keyValuePair.Value.Contains(sender))
				{
					keyValuePair.Value.Remove(sender);
					// Only the user set changes here, not the dictionary, so enumeration stays
					// valid; unloading waits for Update.
					if (keyValuePair.Value.IsEmpty<GameObject>())
					{
						this._soundBanksToUnload.Add(keyValuePair.Key);
					}
				}
			}
			this._eventsOnPlayingStart.Remove(sender);
			this._eventsOnPlayEnd.Remove(sender);
			GamestateSound stateSound = sender.GetComponent<GamestateSound>();
			if (stateSound != null && this._stateSoundsNeedingInit.Contains(stateSound))
			{
				this._stateSoundsNeedingInit.Remove(stateSound);
			}
		}

		/// <summary>
		/// Must be called regularly for queued banks to actually unload; each one is dropped from
		/// tracking before Unload.
		/// </summary>
		public void Update()
		{
			foreach (AK.Wwise.Bank bank in this._soundBanksToUnload)
			{
				this._loadedSoundBanks.Remove(bank);
				bank.Unload();
			}
			this._soundBanksToUnload.Clear();
		}
	}
}
