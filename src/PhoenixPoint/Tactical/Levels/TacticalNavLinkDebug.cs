/*
 * Debug marker for a generated nav link: Awake creates StartLink and EndLink child objects, and
 * TacticalNavLinkCreator positions them and sets the area name.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels;

public class TacticalNavLinkDebug : MonoBehaviour
{
	public Transform StartLink;

	public Transform EndLink;

	public string NavAreaName;

	private void Awake()
	{
		GameObject startLink = new GameObject("StartLink");
		GameObject endLink = new GameObject("EndLink");
		startLink.transform.SetParent(base.transform);
		endLink.transform.SetParent(base.transform);
		StartLink = startLink.transform;
		EndLink = endLink.transform;
	}
}
