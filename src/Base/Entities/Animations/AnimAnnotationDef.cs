/*
 * Tags a clip replacement with a label that searches match case-insensitively.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Entities.Animations
{
	[CreateAssetMenu(fileName = "AnimAnnotationDef", menuName = "Defs/Entities/Animations/AnimAnnotation")]
	public class AnimAnnotationDef : BaseDef
	{
		public string Label;

		public virtual bool Matches(AnimAnnotationDef search)
		{
			// A search with a null Label matches any annotation; otherwise "Reload" and "RELOAD"
			// match each other.
			return search.Label == null || search.Label.Equals(Label, global::System.StringComparison.OrdinalIgnoreCase);
		}

		public static bool Matches(AnimAnnotationDef anno, AnimAnnotationDef search)
		{
			if (anno == null)
			{
				return false;
			}
			return anno.Matches(search);
		}
	}
}
