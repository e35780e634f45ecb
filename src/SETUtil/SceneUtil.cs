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
	}
}
