using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Finds named transforms under a rig, such as the point above a unit or a vehicle's
	/// entrance, and remembers them for the next lookup.
	/// </summary>
	public class AddonsHotTransforms : MonoBehaviour
	{
		private readonly Dictionary<string, Transform> _hotTransforms = new Dictionary<string, Transform>();

		/// <summary>
		/// The first transform of that name under this one, itself included; null when there is
		/// none. A remembered transform that was destroyed is looked up again.
		/// </summary>
		public Transform GetHotTransform(string name)
		{
			if (_hotTransforms.TryGetValue(name, out Transform result) && result != null)
			{
				return result;
			}

			result = null;
			foreach (Transform child in GetComponentsInChildren<Transform>(true))
			{
				if (child.name == name)
				{
					result = child;
					break;
				}
			}

			if (result != null)
			{
				_hotTransforms[name] = result;
			}

			return result;
		}
	}
}
