/*
 * Base for serializable scene data; its def type comes from a SceneDataDefTypeAttribute on the
 * runtime type, and GetDefType returns null when that attribute is absent.
 */
using System;
using System.Reflection;

namespace Base.Build
{
	[Serializable]
	public class SceneData
	{
		public virtual string Name => GetType().Name;

		public Type GetDefType()
		{
			return GetDefType(GetType());
		}

		public static Type GetDefType(Type dataType)
		{
			SceneDataDefTypeAttribute defAttribute = dataType.GetCustomAttribute<SceneDataDefTypeAttribute>();
			return defAttribute?.Type;
		}
	}
}
