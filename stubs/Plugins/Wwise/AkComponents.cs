// Stand-in of the Wwise integration's components: they mark a game object as a Wwise emitter or
// listener and keep their settings; no sound is rendered.
using UnityEngine;

/// <summary>
/// The game object as the sound engine knows it.
/// </summary>
public class AkGameObj : MonoBehaviour
{
	public bool isEnvironmentAware = true;
}

/// <summary>
/// Needs the AkGameObj of its own object, and adds one when the object has none.
/// </summary>
public class AkAudioListener : MonoBehaviour
{
	private void Awake()
	{
		if (GetComponent<AkGameObj>() == null)
			gameObject.AddComponent<AkGameObj>();
	}
}

public class AkSpatialAudioEmitter : MonoBehaviour
{
}
