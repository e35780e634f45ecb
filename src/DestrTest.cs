/*
 * Applies damage to IDamagableObject components in two ways. On a collision it damages at the
 * first contact point. When enabled, it casts a 10-unit forward ray against floor and wall layers,
 * logs the collider hit and damages that object from this transform's position and direction.
 */
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Levels.Destruction;
using UnityEngine;

public class DestrTest : MonoBehaviour
{
    void OnCollisionEnter(Collision col)
    { 
        IDamagableObject destrObj = col.collider.GetComponent<IDamagableObject>();
        if (destrObj != null)
        {
            // The first contact point and this object's x scale are the values passed to the
            // damage call.
            destrObj.ApplyDamage(col.contacts[0].point, transform.localScale.x, 100.0f);
        }
    }

    private void OnEnable()
    {
        RaycastHit hit;
        if ( Physics.Raycast(transform.position, transform.forward, out hit, 10.0f, (int)UnityLayers.FloorWallsAll))
        {
            print(hit.collider);
            IDamagableObject destr = hit.collider.gameObject.GetComponent<IDamagableObject>();
            if (destr != null)
            {
                destr.ApplyDamage(transform.position, transform.forward, 100);
            }
        }
    }
}
