/*
 * One clip swap: the animator clip to replace, its replacement, and an optional annotation used
 * for lookup.
 */
using System;
using UnityEngine;

namespace Base.Entities.Animations
{
	[Serializable]
	public class AnimClipReplacement
	{
		public AnimationClip ToReplace;

		public AnimationClip Replacement;

		public AnimAnnotationDef Annotation;
	}
}
