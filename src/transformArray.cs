/*
 * Every frame, in the editor as well, writes the world positions of this object's direct children
 * into a 128-slot vector array on mat, together with the child count.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

[ExecuteInEditMode]
public class transformArray : MonoBehaviour
{
    public Material mat;
    private Vector4[] _Array;
    private int _ArrayLength;
    void Start()
    {

    }

    void Awake()
    {

    }

    void OnEnable()
    {

    }

    void Update()
    {

        _ArrayLength = transform.childCount;
        _Array = new Vector4[128];
        var children = transform.Cast<Transform>().ToArray();
        for (var i = 0; i < _ArrayLength; ++i)
        {
            // The Vector3 converts with w set to 0; slots past the child count stay zero.
            Vector4 pos = children[i].position;
            _Array[i] = pos;

        }
        mat.SetVectorArray("_Array", _Array);
        mat.SetInt("_ArrayLength", _ArrayLength);
    }
}
