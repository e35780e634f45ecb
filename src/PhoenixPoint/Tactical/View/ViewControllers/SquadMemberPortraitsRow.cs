/*
 * Empty MonoBehaviour for a row of squad member portraits.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
	public class SquadMemberPortraitsRow : MonoBehaviour
	{
	}
}
