using System;
using System.Collections.Generic;
using System.Linq;

namespace Base.Serialization.General
{
	/// <summary>
	/// Serialization rules for a type that cannot carry the attributes itself: its type
	/// attribute, member attributes by name, a custom create method and callbacks.
	/// </summary>
	public class CustomSerializedTypeData
	{
		public Type Type { get; }
		public SerializeTypeAttribute TypeAttribute { get; }
		public MethodDelegate CustomCreateMethod;
		public bool CreateCanFail;
		public MethodDelegate PreWriteCallback;
		public MethodDelegate PostReadCallback;
		public MethodDelegate ShouldSerializeMemberCallback;

		private readonly Dictionary<string, SerializeMemberAttribute> _members = new Dictionary<string, SerializeMemberAttribute>();

		public CustomSerializedTypeData(Type type, SerializeTypeAttribute typeAttribute)
		{
			Type = type;
			TypeAttribute = typeAttribute;
		}

		public void AddMemberData(string memberName, SerializeMemberAttribute memberAttribute)
		{
			_members[memberName] = memberAttribute;
		}

		public SerializeMemberAttribute GetMemberAttribute(string memberName)
		{
			_members.TryGetValue(memberName, out SerializeMemberAttribute attr);
			return attr;
		}

		/// <summary>
		/// The members read and written through methods rather than a field or property.
		/// </summary>
		public IEnumerable<SerializeMemberAttribute> GetFunctionProperties()
		{
			return _members.Values.Where(m => m.IsFunctionProperty);
		}
	}
}
