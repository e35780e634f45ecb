/*
 * While SlideActive, eases SlidingImage's local position toward an offset opposite the cursor's
 * distance from this rect's centre. TargetPos builds a rect of this transform's size, scaled by
 * lossyScale, around its world position. It returns zero when the cursor is outside that rect, so
 * the image drifts back to the origin.
 */
using Base.Core;
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers
{
	public class ParalaxController : MonoBehaviour
	{
		public bool SlideActive;
		public float SlideIntensity = 0.8f;
		public float DampeningFactor = 0.3f;
		[LinkableUIAsset]
		public Image SlidingImage;
		private void Update()
		{
			if (SlideActive)
			{
				Vector3 target = TargetPos();
				Vector3 current = SlidingImage.transform.localPosition;
				Vector3 step = target - current;
				float deltaTime = Time.deltaTime;
				// Each frame covers DampeningFactor times deltaTime of the remaining gap; for
				// example, 0.3 × 0.016 moves the image about 0.48% of the way at 60 fps.
				step *= DampeningFactor * deltaTime;
				SlidingImage.transform.localPosition = current + step;
			}
		}
		private Vector3 TargetPos()
		{
			Vector3 cursor = CursorPos();
			RectTransform rectTransform = base.transform as RectTransform;
			Rect rect = rectTransform.rect;
			Vector2 cornerToCentre = rect.center - rect.position;
			Vector2 worldOffset = (Vector2)rectTransform.position - rect.center;
			// This places the rect so that its centre equals the world position minus the local
			// rect centre, which is the world position itself when the pivot is centred.
			rect.position = worldOffset - cornerToCentre;
			Vector2 center = rect.center;
			rect.height *= rectTransform.lossyScale.y;
			rect.width *= rectTransform.lossyScale.x;
			// Width and height are scaled, then the saved centre is restored, so the rect grows
			// around the same point.
			rect.center = center;
			if (!rect.Contains(cursor))
			{
				return Vector2.zero;
			}
			// For example, a cursor 100 units right of centre with intensity 0.8 gives a target x
			// of -80.
			return ((Vector3)rect.center - cursor) * SlideIntensity;
		}
		private Vector3 CursorPos()
		{
			// An active free-cursor object takes priority over the mouse position.
			GameObject cursorObject = GameUtl.GetFreeCursorController().CursorObject;
			if (cursorObject != null && cursorObject.activeInHierarchy)
			{
				return cursorObject.transform.position;
			}
			return Input.mousePosition;
		}
	}
}
