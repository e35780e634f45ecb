/*
 * Status bar line that holds an actor and an expiry time for other code, and writes its message
 * into the Text on the same object.
 */
using Base.Core;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class StatusBarMessageElementController : MonoBehaviour
	{
		public GeoActor ChaseActor;

		public TimeUnit ExpiresAt;

		public void SetText(string message)
		{
			GetComponent<Text>().text = message;
		}
	}
}
