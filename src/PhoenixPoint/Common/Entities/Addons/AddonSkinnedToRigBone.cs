using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Put on a bone of an addon's visuals that skin to the rig, to say how the bone joins the
	/// rig. A bone without it is reparented to the rig bone of the same name; DontMove leaves it
	/// where it is.
	/// </summary>
	public class AddonSkinnedToRigBone : MonoBehaviour
	{
		public enum SkinRule
		{
			ReparentToEquivalentRigBone,
			AddToCorrespondingRigParent,
			DontMove
		}

		public SkinRule Rule;
	}
}
