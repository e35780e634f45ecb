/*
 * A soft mask that reports whether it is alive and masking, hands out replacement materials for
 * originals, takes them back, and updates a transform's children.
 */
using UnityEngine;
namespace SoftMasking
{
	public interface ISoftMask
	{
		bool isAlive { get; }

		bool isMaskingEnabled { get; }

		void ReleaseReplacement(Material replacement);

		Material GetReplacement(Material original);

		void UpdateTransformChildren(Transform transform);
	}
}
