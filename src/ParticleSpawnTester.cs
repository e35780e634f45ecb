/*
 * Each press of Key destroys the previous instance and spawns a fresh copy of prefab as a child at
 * zero local position, identity rotation and unit scale.
 */
using UnityEngine;

public class ParticleSpawnTester : MonoBehaviour
{
    public KeyCode Key = KeyCode.G;
    public GameObject prefab;
    private GameObject _instance;

    private void Update()
    {
        if (Input.GetKeyDown(Key))
        {
            // Unity's object check also treats an already destroyed instance as absent.
            if (_instance)
            {
                Destroy(_instance);
            }
            if (prefab)
            {
                _instance = Instantiate(prefab, transform, false);
                _instance.transform.localPosition = Vector3.zero;
                _instance.transform.localRotation = Quaternion.identity;
                _instance.transform.localScale = Vector3.one;
            }
        }
    }
}
