/*
 * Marker attribute, usable only on classes, with no data.
 */
using System;

namespace SoftMasking {
	[AttributeUsage(AttributeTargets.Class)]
	public class GlobalMaterialReplacerAttribute : Attribute {}
}
