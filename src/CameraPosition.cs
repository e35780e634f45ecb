/*
 * Moves this object to the position and rotation of the next transform in CameraPositions each
 * time C is pressed.
 */
using UnityEngine;

public class CameraPosition : MonoBehaviour
{
    public Transform[] CameraPositions;
    private int currentCameraPosition;
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.C))
        {
            // The index starts at 0 and advances before it is used, so with 3 positions the
            // presses visit 1, 2, 0, 1.
            currentCameraPosition++;
            if (currentCameraPosition >= CameraPositions.Length)
                currentCameraPosition = 0;
            transform.position = CameraPositions[currentCameraPosition].position;
            transform.rotation = CameraPositions[currentCameraPosition].rotation;
        }
    }
}
