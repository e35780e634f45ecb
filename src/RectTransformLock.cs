/*
 * Pins the RectTransform's world position to where it was in Awake plus Offset, reapplying it
 * every LateUpdate so parent movement is undone.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class RectTransformLock : MonoBehaviour
{
	[Tooltip("Can be used to animate the position of the child separately from the parent.")]
	public Vector3 Offset;
    RectTransform rectTransform;
	 
    Vector3 startPosition;
	 
	 
    void Awake ()
    {
        rectTransform = GetComponent<RectTransform>();
        startPosition = transform.position;
    }
	 
    void LateUpdate ()
    {
        rectTransform.position = startPosition + Offset;
    }
}
