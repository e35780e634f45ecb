using UnityEngine;

namespace PhoenixPoint.Tactical.Levels;

/// <summary>
/// Debug markers for a procedural nav link's ends and area.
/// </summary>
public class TacticalNavLinkDebug : MonoBehaviour
{
	public Transform StartLink;

	public Transform EndLink;

	public string NavAreaName;

	/// <summary>
	/// Children are made in Awake, so StartLink and EndLink are ready as soon as AddComponent
	/// returns.
	/// </summary>
	private void Awake()
	{
		GameObject gameObject = new GameObject("StartLink");
		GameObject gameObject2 = new GameObject("EndLink");
		gameObject.transform.SetParent(base.transform);
		gameObject2.transform.SetParent(base.transform);
		StartLink = gameObject.transform;
		EndLink = gameObject2.transform;
	}
}
