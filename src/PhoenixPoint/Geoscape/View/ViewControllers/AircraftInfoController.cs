/*
 * Fills an aircraft detail panel from plain values: a sprite, a name, a localized description and
 * four numbers shown as text. ShowInfo shows or hides the panel by activating its own GameObject.
 */
using Base.Core;
using Base.Entities.Statuses;
using Base.UI;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class AircraftInfoController : MonoBehaviour
	{
		public void ShowInfo(bool isShown)
		{
			base.gameObject.SetActive(isShown);
		}

		public void SetInfo(Sprite art, string name, LocalizedTextBind description, int capacity, int speed, int range, int durability)
		{
			AircraftArt.sprite = art;
			AircraftName.text = name;
			// The description is localized once, when SetInfo runs, and stored as plain text.
			AircraftDescription.text = description.Localize();
			AircraftCapacity.text = capacity.ToString();
			AircraftSpeed.text = speed.ToString();
			AircraftRange.text = range.ToString();
			AircraftDurability.text = durability.ToString();
		}

		public Image AircraftArt;

		public Text AircraftName;

		public Text AircraftDescription;

		public Text AircraftCapacity;

		public Text AircraftSpeed;

		public Text AircraftRange;

		public Text AircraftDurability;
	}
}
