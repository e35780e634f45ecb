/*
 * Holds a reference to a Text element used to show a description.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal;

public class DescriptionController : MonoBehaviour
{
	public Text Description;
}
