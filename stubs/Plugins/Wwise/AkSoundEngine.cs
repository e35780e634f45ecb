// Stand-in of the Wwise sound engine, a sound device: it plays nothing and answers success, and
// keeps what was posted, set and loaded, so the callers' logic runs and can be checked.
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
	/// <summary>
	/// One event posted on a game object (null for none), with the playing id it was given.
	/// </summary>
	public struct PostedEvent
	{
		public uint EventId;
		public GameObject GameObject;
		public uint PlayingId;
	}

	private static readonly List<PostedEvent> _postedEvents = new List<PostedEvent>();
	private static readonly Dictionary<uint, uint> _states = new Dictionary<uint, uint>();
	private static readonly Dictionary<(GameObject, uint), uint> _switches = new Dictionary<(GameObject, uint), uint>();
	private static readonly Dictionary<(GameObject, uint), float> _rtpcValues = new Dictionary<(GameObject, uint), float>();
	private static readonly Dictionary<GameObject, string> _registeredObjects = new Dictionary<GameObject, string>();
	private static readonly HashSet<uint> _loadedBanks = new HashSet<uint>();
	private static uint _lastPlayingId;

	public static IReadOnlyList<PostedEvent> PostedEvents => _postedEvents;

	public static bool IsInitialized() => true;

	public static AKRESULT RegisterGameObj(GameObject gameObject, string name)
	{
		_registeredObjects[gameObject] = name;
		return AKRESULT.AK_Success;
	}

	public static AKRESULT UnregisterGameObj(GameObject gameObject)
	{
		_registeredObjects.Remove(gameObject);
		return AKRESULT.AK_Success;
	}

	public static bool IsGameObjectRegistered(GameObject gameObject) => _registeredObjects.ContainsKey(gameObject);

	public static uint PostEvent(uint eventId, GameObject gameObject)
	{
		uint playingId = ++_lastPlayingId;
		_postedEvents.Add(new PostedEvent { EventId = eventId, GameObject = gameObject, PlayingId = playingId });
		return playingId;
	}

	public static AKRESULT SetState(uint stateGroup, uint state)
	{
		_states[stateGroup] = state;
		return AKRESULT.AK_Success;
	}

	public static uint GetState(uint stateGroup) => _states.TryGetValue(stateGroup, out uint state) ? state : 0;

	public static AKRESULT SetSwitch(uint switchGroup, uint switchState, GameObject gameObject)
	{
		_switches[(gameObject, switchGroup)] = switchState;
		return AKRESULT.AK_Success;
	}

	public static uint GetSwitch(uint switchGroup, GameObject gameObject) => _switches.TryGetValue((gameObject, switchGroup), out uint state) ? state : 0;

	/// <summary>
	/// A null game object sets the global value.
	/// </summary>
	public static AKRESULT SetRTPCValue(uint rtpcId, float value, GameObject gameObject = null)
	{
		_rtpcValues[(gameObject, rtpcId)] = value;
		return AKRESULT.AK_Success;
	}

	/// <summary>
	/// The value set on the game object, else the global value, else 0.
	/// </summary>
	public static float GetRTPCValue(uint rtpcId, GameObject gameObject = null)
	{
		if (gameObject != null && _rtpcValues.TryGetValue((gameObject, rtpcId), out float value))
			return value;
		return _rtpcValues.TryGetValue((null, rtpcId), out value) ? value : 0f;
	}

	public static AKRESULT LoadBank(uint bankId)
	{
		_loadedBanks.Add(bankId);
		return AKRESULT.AK_Success;
	}

	public static AKRESULT UnloadBank(uint bankId)
	{
		_loadedBanks.Remove(bankId);
		return AKRESULT.AK_Success;
	}

	public static bool IsBankLoaded(uint bankId) => _loadedBanks.Contains(bankId);
}
