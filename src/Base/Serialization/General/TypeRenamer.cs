using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Base.Serialization.General
{
	/// <summary>
	/// Finds the type that data saved under an older full type name now loads as, from the
	/// PreviousFullNames of the serialized types.
	/// </summary>
	public class TypeRenamer
	{
		private readonly Dictionary<string, Type> _renamed = new Dictionary<string, Type>();

		public TypeRenamer(Serializer serializer)
		{
			foreach (Type type in GetTypes())
			{
				SerializeTypeAttribute attr = serializer.GetTypeSerializeAttribute(type);
				if (attr?.PreviousFullNames == null)
				{
					continue;
				}
				foreach (string previousName in attr.PreviousFullNames)
				{
					_renamed[previousName] = type;
				}
			}
		}

		private static IEnumerable<Type> GetTypes()
		{
			try
			{
				return typeof(TypeRenamer).Assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}

		/// <summary>
		/// The assembly qualified name of the type now saved under the old name, or the name
		/// unchanged when no type was renamed from it.
		/// </summary>
		public string GetRenamedTypeName(string assemblyQualifiedName)
		{
			string fullName = assemblyQualifiedName.Split(',')[0].Trim();
			return _renamed.TryGetValue(fullName, out Type type) ? type.AssemblyQualifiedName : assemblyQualifiedName;
		}
	}
}
