/*
 * Empty component that runs in edit mode; it defines no behavior.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BuildingOrganizer : MonoBehaviour
{
}
