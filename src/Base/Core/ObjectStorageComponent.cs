/*
 * Keeps GameObjects parked under named group children of an ObjectStorage child, which Awake finds
 * or creates, so they can be stored and listed by group.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Base.Core
{
  public class ObjectStorageComponent : MonoBehaviour
  {
    private GameObject _storageObj;

    private void Awake()
    {
      _storageObj = UnityUtil.FindOrCreateTransform(gameObject, "ObjectStorage").gameObject;
    }

    public void AddObjectToGroup(string group, GameObject obj)
    {
      var groupTransform = UnityUtil.FindOrCreateTransform(_storageObj, group);
      obj.transform.parent = groupTransform;
    }

    public IEnumerable<GameObject> GetObjectsFromGroup(string group)
    {
      var groupTransform = _storageObj.transform.Find(group); // FindChild is obsolete		
      // A group that was never added yields nothing; children are read lazily, while the caller
      // enumerates.
      if (groupTransform != null)
      {
        foreach (Transform child in groupTransform)
        {
          yield return child.gameObject;
        }
      }
    }
  }
}
