/*
 * Empty marker attribute, plus an abstract base class whose only constructor is protected.
 */
using UnityEngine;

namespace UnityTools
{
	public class InspectorCopyableAttribute : PropertyAttribute
	{
	}

	public abstract class InspectorCopyableBase
	{
		protected InspectorCopyableBase() {}
	}
}
