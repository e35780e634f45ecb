// Stand-in of the Wwise integration's references to sound-bank content (AK.Wwise): each names an
// object by its name and id; an id of 0 is a reference that was never set. They act through the
// AkSoundEngine stand-in, which plays nothing; the log tells what a sound device would have done.
using System;
using UnityEngine;

namespace AK.Wwise
{
	[Serializable]
	public abstract class BaseType
	{
		public string Name;
		public uint Id;

		public bool IsValid() => Id != 0;

		/// <summary>
		/// References to one object of the sound banks are equal, wherever they are set.
		/// </summary>
		public override bool Equals(object obj) => obj is BaseType other && other.GetType() == GetType() && other.Id == Id;

		public override int GetHashCode() => (int)Id;
	}

	/// <summary>
	/// A value within a group: a switch or a state.
	/// </summary>
	[Serializable]
	public abstract class BaseGroupType : BaseType
	{
		public uint GroupId;
	}

	[Serializable]
	public class Event : BaseType
	{
		/// <summary>
		/// Returns the playing id, or 0 when the reference is not set.
		/// </summary>
		public uint Post(GameObject gameObject)
		{
			if (!IsValid())
				return 0;
			Debug.Log($"Wwise: event {Name} posted on {(gameObject != null ? gameObject.name : "none")}");
			return AkSoundEngine.PostEvent(Id, gameObject);
		}
	}

	[Serializable]
	public class Bank : BaseType
	{
		public void Load(bool decodeBank = false, bool saveDecodedBank = false)
		{
			Debug.Log($"Wwise: bank {Name} loaded");
			AkSoundEngine.LoadBank(Id);
		}

		/// <summary>
		/// The stand-in loads at once, so the callback runs before this returns.
		/// </summary>
		public void LoadAsync(AkCallbackManager.BankCallback callback = null)
		{
			Debug.Log($"Wwise: bank {Name} loaded");
			AKRESULT result = AkSoundEngine.LoadBank(Id);
			callback?.Invoke(Id, IntPtr.Zero, result, 0, null);
		}

		public void Unload()
		{
			Debug.Log($"Wwise: bank {Name} unloaded");
			AkSoundEngine.UnloadBank(Id);
		}
	}

	[Serializable]
	public class RTPC : BaseType
	{
		public void SetValue(GameObject gameObject, float value)
		{
			AkSoundEngine.SetRTPCValue(Id, value, gameObject);
		}

		public void SetGlobalValue(float value)
		{
			Debug.Log($"Wwise: {Name} = {value}");
			AkSoundEngine.SetRTPCValue(Id, value);
		}
	}

	[Serializable]
	public class Switch : BaseGroupType
	{
	}

	[Serializable]
	public class State : BaseGroupType
	{
	}
}
