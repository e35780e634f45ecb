/*
 * Keeps spare objects on a stack and hands out the most recently returned one first. Returning a
 * GameObject deactivates it, and taking one reactivates it. When the stack is empty, a new
 * instance of the prefab is created under the given parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace SubtitltesTool
{
    public class ObjectPool<T>
    {
        Stack<T> stack;

        public ObjectPool()
        {
            stack = new Stack<T>();
        }

        public void PutObject(T obj)
        {
           
            stack.Push(obj);
        }

        public T GetObject()
        {
            if (stack.Count > 0)
            {
                return stack.Pop();
            }
            return default(T);
        }

        public void PutGameObject(T obj)
        {
            GameObject gameObject = obj as GameObject;
            if(gameObject == null)
            {
                // Anything that is not a GameObject is refused with a NullReferenceException.
                throw new System.NullReferenceException();
            }
            gameObject.SetActive(false);
            stack.Push(obj);
        }

        public GameObject GetGameObject(GameObject prefab = null, Transform parent = null)
        {
            GameObject result = null;
            if (stack.Count > 0)
            {
                result = stack.Pop() as GameObject;
            }
            else if (prefab != null)
            {
                // A reused object keeps the parent it already had; parent applies only to new
                // instances.
                result = GameObject.Instantiate(prefab, parent);
            }
            if (result != null)
            {
                result.SetActive(true);
            }
            
            return result;
        }
    }
}
