using System.Collections.Generic;
using UnityEngine;

namespace SETUtil
{
	public static class SceneUtil
	{
		/// <summary>
		/// Destroys the object at the end of the frame while playing, at once otherwise.
		/// </summary>
		public static void SmartDestroy(this Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (Application.isPlaying)
			{
				Object.Destroy(obj);
			}
			else
			{
				Object.DestroyImmediate(obj);
			}
		}
	
		/// <summary>
		/// Every transform below the root, parents before their children, and the root itself
		/// first when asked.
		/// </summary>
		public static List<Transform> CollectAllChildren(Transform root, bool includeSelf)
		{
			var result = new List<Transform>();
			if (includeSelf)
			{
				result.Add(root);
			}
			for (int i = 0; i < root.childCount; i++)
			{
				result.AddRange(CollectAllChildren(root.GetChild(i), true));
			}
			return result;
		}
	}
}
