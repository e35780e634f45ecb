/*
 * Builds a grid of blocks on Start and rebuilds it while G is held. GenerateCity places each
 * block's corner, GenRect starts one row there and another depth units forward, and GenerateBlock
 * fills each row along transform.right with random prefabs snapped to flat ground. Buildings grow
 * taller nearer the closest center, and every kept one is stored in built so Update can destroy it
 * before regenerating.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityGenerator2 : MonoBehaviour
{
    public int blocksX;

    public int blocksZ;

    /// <summary>
    /// Row length in world units that GenerateBlock fills; one unit of building scale spans 10
    /// world units.
    /// </summary>
    public float width = 50;

    public float depth = 40;
    public float centerSize = 100;


    public float streetWidth = 10;


    public float skyScraperHeight = 20;

    public Transform[] buildings;

    public List<GameObject> built;

    public GameObject[] centers;
    public int layerNum = 0;

    void Start()
    {

        GenerateCity();


    }


    void Update()
    {
        // GetKey is true on every frame the key is held, so holding G rebuilds the city each
        // frame.
        if (Input.GetKey(KeyCode.G))
        {
            foreach (GameObject b in built)
            {
                Destroy(b);
            }

            built.Clear();

            GenerateCity();
        }
    }

    void GenerateCity()
    {
        for (int i = 0; i < blocksX * blocksZ; i++)
        {

            // The integer Random.Range(1, 2) always returns 1, so blocks sit width + streetWidth
            // apart in x; the subtracted offset shifts the grid back, e.g. blocksX = 3, width =
            // 50, streetWidth = 10 gives x = -50, 10, 70.
            GenRect(new Vector3((i % blocksX) * (width + streetWidth * Random.Range(1, 2)), 0, Mathf.Floor(i / blocksX) * (depth + streetWidth * Random.Range(1, 2))) + transform.position - new Vector3(blocksX / 2 * width, 0, blocksZ / 2 * depth));


        }
    }


    void GenRect(Vector3 start)
    {
        GenerateBlock(start, 1);
        // The second row starts depth units forward and, with flipper -1, extends back toward the
        // first row.
        GenerateBlock(start + transform.forward * depth, -1);
    }

    public float DistamceToNearestCneter(Vector3 start)
    {
        if (centers.Length > 0)
        {
            float shortest = 9999;
            foreach (GameObject center in centers)
            {
                float currentDist = Vector3.Distance(start, center.transform.position);
                if (currentDist < shortest)
                {
                    shortest = currentDist;
                }
            }
            return shortest;
        }
        else
        {
            return 9999;
        }
    }

    void GenerateBlock(Vector3 start, int flipper)
    {
        if (buildings.Length == 0)
        {
            print("Add buildings");
        }
        else
        {
            float height = 2f;
            float currentDistance = 0;
            bool generating = true;
            

            while (generating)
            {



                float sizeRight;
                // Integer Random.Range(1, 3) gives 1 or 2, so buildings are 10 or 20 units wide
                // while over 12 units remain; a remainder between 3 and 12 becomes one last
                // narrower building, e.g. 7 left gives sizeRight 0.7.
                if (width - currentDistance > 12)
                {
                    sizeRight = (int)Random.Range(1,3);
                }
                else
                {
                    if (width - currentDistance > 3)
                    {

                        sizeRight = (width - currentDistance) / 10;
                        generating = false;
                    }
                    else
                    {



                        generating = false;
                        return;
                    }
                }



                Transform t = Instantiate<Transform>(buildings[Mathf.RoundToInt(Random.Range(0, buildings.Length))], start, transform.rotation);

                Vector3 position = t.transform.position;

                float sizeForward = Random.Range(1, 3);

                position += t.transform.right * sizeRight / 2f * 10f;
                position += t.transform.forward * sizeForward / 2f * 10f * flipper;



                // About 5% of lots stay empty, but the cursor still advances past them.
                if (Random.value > 0.95f)
                {
                    Destroy(t.gameObject);
                    currentDistance += sizeRight * 10;
                    start += t.transform.right * sizeRight * 10;

                }
                else
                {
                    RaycastHit hit;
                    if (Physics.Raycast(t.transform.position, new Vector3(0, -1, 0), out hit, 1024))
                    {
                        // Only surfaces within roughly 26 degrees of level are accepted; the
                        // building is then sunk 5 units below the hit point.
                        if (Vector3.Dot(Vector3.up, hit.normal) > .9f)
                        {
                            position.y -= (hit.distance + 5);
                        }
                        else
                        {
                            Destroy(t.gameObject);
                            currentDistance += sizeRight * 10;
                            start += t.transform.right * sizeRight * 10;
                            continue;
                        }
                    }
                    else
                    {
                        Destroy(t.gameObject);
                        currentDistance += sizeRight * 10;
                        start += t.transform.right * sizeRight * 10;
                        continue;
                    }


                    t.transform.position = position;


                    float dist = DistamceToNearestCneter(t.transform.position);

                    if (dist < centerSize)
                    {
                        // Height falls linearly from 4 + skyScraperHeight at a center to 4 at
                        // centerSize, e.g. dist 25, centerSize 100, skyScraperHeight 20 gives 19.
                        height = 4f + ((1 - dist / centerSize) * skyScraperHeight);
                    }
                    else
                    {
                        height = 2f;
                    }

                    t.transform.localScale = new Vector3(sizeRight, Random.Range(1.2f, height), sizeForward);

                    start += t.transform.right * sizeRight * 10;
                    currentDistance += sizeRight * 10;
                    built.Add(t.gameObject);
                }
            }

        }
    }
}
