/*
 * Fills a row along this object's negative right axis with random copies of the given prefabs,
 * spaced by their mesh widths and jittered in depth and yaw. Start builds the row once, and
 * pressing G destroys the tracked copies and rebuilds it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShelfStacker : MonoBehaviour
{
    public Transform[] objects;
    public float length = 3;
    public float density = 0.9f;

    private int killCounter;

    public List<GameObject> objs;
    void Start()
    {
        Stack();
    }

    private void Update()
    {
        if(Input.GetKeyUp(KeyCode.G))
        {
            foreach (var item in objs)
            {
                Destroy(item);
            }
            objs.Clear();
            Stack();
        }
    }

    private void Stack()
    {
        float currentSpacing = 0;
        killCounter = 0;

        // Stops once 0.1 or less of length remains, or after 101 placements; skipped gaps don't
        // count toward that cap.
        while(length - currentSpacing > 0.1f && killCounter <= 100)
        {
            // With density 0.9, about one pass in ten leaves a 0.15 to 0.3 gap instead of placing
            // an item.
            if (Random.value > density)
            {
                currentSpacing += Random.Range(0.15f, 0.3f);
                continue;
            }

            Transform item = Instantiate(objects[Mathf.RoundToInt(Random.Range(0, objects.Length))], transform.position + (currentSpacing * transform.right) * -1, transform.rotation);
            float itemLength = item.GetChild(0).GetComponent<MeshFilter>().mesh.bounds.size.x;

            var rotation = item.transform.localEulerAngles + new Vector3(0, Random.Range(-14, 15), 0);
            // With width 0.4 at spacing 1, the pivot moves to 1.2 along the row.
            var position = item.transform.position + transform.right * -itemLength / 2 + transform.forward * Random.Range(-0.2f,0.2f);
            item.transform.position = position;
            item.transform.localEulerAngles = rotation;

            currentSpacing += itemLength + Random.Range(0, 0.05f);

            objs.Add(item.gameObject);
            killCounter++;
        }
    }
}
