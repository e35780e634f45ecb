/*
 * Copies this transform's world position and rotation onto its parent, and multiplies the parent's
 * local scale by this local scale, each only when its flag is set.
 */
using UnityEngine;

namespace Base.Utils
{
	public class ApplyTransformToParent : MonoBehaviour
	{
		public bool Position = true;
		public bool Rotation = true;
		public bool Scale = true;
		
		public void Execute()
		{
			if (Position)
			{
				transform.parent.position = transform.position;
			}

			if (Rotation)
			{
				transform.parent.rotation = transform.rotation;
			}

			if (Scale)
			{
				transform.parent.localScale = Vector3.Scale(transform.parent.localScale, transform.localScale);
			}

		}
	}
}
