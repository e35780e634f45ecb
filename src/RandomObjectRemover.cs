/*
 * Declares a component with no members, so attaching it adds no behavior.
 */
using UnityEngine;
using UnityEngine.Rendering;


public class RandomObjectRemover : MonoBehaviour
{


}
