/*
 * Keeps this transform at the vertical offset from a reference joint that was captured in Awake,
 * moving it to follow each frame while leaving its own x and z untouched.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities {
  public class CharacterLightPosConstraint : MonoBehaviour {
    public Transform YReferenceJoint;

    private float _initialYOffset;

    private void Awake() {
      _initialYOffset = transform.position.y - YReferenceJoint.position.y;
    }

    private void LateUpdate() {
      transform.position = new Vector3(transform.position.x, YReferenceJoint.position.y + _initialYOffset,
        transform.position.z);
    }
  }
}
