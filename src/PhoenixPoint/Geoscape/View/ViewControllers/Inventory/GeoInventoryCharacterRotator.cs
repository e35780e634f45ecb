/*
 * Turns a character model around its vertical axis while the pointer is dragged over this UI
 * element. At drag start the pointer is projected into the world at the character's flat distance
 * from the camera, and the character's rotation is saved. Each drag event measures the world X
 * offset from that start point and turns it into a yaw relative to the saved rotation. OnBeginDrag
 * has to run before OnDrag so that the stored point and rotation exist.
 */
using Base.Utils.Maths;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Inventory {
    public class GeoInventoryCharacterRotator : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {
        public Transform CharacterRoot;
        public float RotationSpeed = 1;
        public float CharacterCapsuleRadius = 0.5f;

        private Vector3 _beginDragPoint;
        private Quaternion _beginDragRotation;

        public void OnBeginDrag(PointerEventData eventData) {
            if (CharacterRoot == null) {
                return;
            }

            Camera mainCamera = Camera.main;
            // The depth given to ScreenToWorldPoint is the flat camera-to-character distance, so
            // the projected point lies near the character and drag distances are measured at the
            // model's depth.
            Vector3 screenPoint = new Vector3(eventData.position.x, eventData.position.y, GetDistanceToCharacter(Camera.main));
            Vector3 point = mainCamera.ScreenToWorldPoint(screenPoint);

            _beginDragPoint = point;
            _beginDragRotation = CharacterRoot.transform.rotation;
        }

        public void OnEndDrag(PointerEventData eventData) {
            // Ending the drag applies the rotation for the final pointer position once more.
            OnDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData) {
            if (CharacterRoot == null) {
                return;
            }

            Camera mainCamera = Camera.main;

            float characterCircumference = 2 * Mathf.PI * CharacterCapsuleRadius;

            Vector3 screenPoint = new Vector3(eventData.position.x, eventData.position.y, GetDistanceToCharacter(Camera.main));
            Vector3 worldPoint = mainCamera.ScreenToWorldPoint(screenPoint);
            float distanceX = worldPoint.x - _beginDragPoint.x;
            // CharacterCapsuleRadius cancels out, so the turn is distanceX * RotationSpeed /
            // radius. With the default radius 0.5 the circumference is about 3.14; a 1.57-unit
            // drag gives myPart 0.5 and, at speed 1, a turn of π radians (180 degrees).
            float myPart = distanceX / characterCircumference;
            float turnInRadians = myPart * 2 * Mathf.PI * RotationSpeed;

            Vector3 euler = _beginDragRotation.eulerAngles;
            // The turn is subtracted, so movement toward positive world X lowers the Y angle.
            // Pitch and roll of the start rotation are kept, and each frame works from the saved
            // rotation rather than adding to the last one.
            Quaternion newRotation = Quaternion.Euler(euler.x, euler.y - turnInRadians * Mathf.Rad2Deg, euler.z);
            CharacterRoot.rotation = newRotation;
        }

        private float GetDistanceToCharacter(Camera camera) {

            // Both points are flattened to Y = 0, so height differences do not change the depth.
            // The camera point is taken at the near clip plane, not at the camera origin.
            Vector3 cameraPoint = (camera.transform.position + (camera.transform.forward * camera.nearClipPlane)).SetY(0);
            Vector3 characterPoint = (CharacterRoot.transform.position).SetY(0);

            float distance = Vector3.Distance(cameraPoint, characterPoint);

            return distance;
        }
    }
}
