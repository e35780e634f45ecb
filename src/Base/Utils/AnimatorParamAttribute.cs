using UnityEngine;

namespace Base.Utils
{
	/// <summary>
	/// Dropdown list of animation parameters.
	/// </summary>
	public class AnimatorParamAttribute : PropertyAttribute
	{
		
	}
}
