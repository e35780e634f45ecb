using System;
using System.Linq;
using System.Reflection;

namespace Base.Serialization.General
{
	/// <summary>
	/// A method found by reflection, called with its arguments as an array: a static method
	/// through Invoke, an instance method through InvokeOnTarget.
	/// </summary>
	public class MethodDelegate
	{
		public MethodInfo Method { get; }

		/// <summary>
		/// The method of that name declared on the type, public or not, static first.
		/// </summary>
		public MethodDelegate(Type type, string methodName)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
			Method = type.GetMethods(flags).Where(m => m.Name == methodName).OrderBy(m => m.IsStatic ? 0 : 1).FirstOrDefault()
				?? throw new ArgumentException($"Method {methodName} not found on {type}");
		}

		/// <summary>
		/// The type is not needed when the method is known.
		/// </summary>
		public MethodDelegate(Type type, MethodInfo method)
		{
			Method = method;
		}

		public object Invoke(params object[] args)
		{
			return Method.Invoke(null, args);
		}

		/// <summary>
		/// Calls the method on the target with the rest of the arguments.
		/// </summary>
		public object InvokeOnTarget(object target, params object[] args)
		{
			return Method.Invoke(target, args);
		}
	}
}
