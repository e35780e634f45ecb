using System.Collections.Generic;
using System.Reflection;

namespace Base.Serialization.General
{
	/// <summary>
	/// One serialized member of a type: a field, a property, or a function property read and
	/// written through methods. It is written under its own name and read under that name or any
	/// of its previous names.
	/// </summary>
	public class SerializationMember
	{
		public MemberInfo MemberInfo { get; }
		public SerializationType SerializationType { get; }
		public SerializeMemberAttribute SerializeMemberAttribute { get; }
		public bool IsCreateParam;
		public List<string> Names { get; } = new List<string>();

		public SerializationMember(MemberInfo memberInfo, SerializationType serializationType, SerializeMemberAttribute serializeMemberAttribute)
		{
			MemberInfo = memberInfo;
			SerializationType = serializationType;
			SerializeMemberAttribute = serializeMemberAttribute;
			Names.Add(OwnName);
			if (serializeMemberAttribute?.PreviousNames != null)
			{
				Names.AddRange(serializeMemberAttribute.PreviousNames);
			}
		}

		public string OwnName => MemberInfo?.Name ?? GetValueMethod.Name;

		public MethodInfo GetValueMethod => SerializeMemberAttribute?.GetValueMethod;
		public MethodInfo SetValueMethod => SerializeMemberAttribute?.SetValueMethod;

		public bool HasDefaultValue => SerializeMemberAttribute?.HasDefaultValue ?? false;
		public object DefaultValue => SerializeMemberAttribute?.DefaultValue;

		/// <summary>
		/// Write-only members are set only through a create call; a function property needs its
		/// set method.
		/// </summary>
		public bool CanSetValue
		{
			get
			{
				if (SerializeMemberAttribute?.SerializeMode == SerializeMode.WriteOnly)
				{
					return false;
				}
				if (MemberInfo == null)
				{
					return SetValueMethod != null;
				}
				return !(MemberInfo is PropertyInfo property) || property.CanWrite;
			}
		}

		public object GetValue(object o)
		{
			switch (MemberInfo)
			{
				case FieldInfo field:
					return field.GetValue(o);
				case PropertyInfo property:
					return property.GetValue(o);
				default:
					return GetValueMethod.IsStatic ? GetValueMethod.Invoke(null, new[] { o }) : GetValueMethod.Invoke(o, null);
			}
		}

		public void SetValue(object o, object value)
		{
			switch (MemberInfo)
			{
				case FieldInfo field:
					field.SetValue(o, value);
					break;
				case PropertyInfo property:
					property.SetValue(o, value);
					break;
				default:
					if (SetValueMethod.IsStatic)
						SetValueMethod.Invoke(null, new[] { o, value });
					else
						SetValueMethod.Invoke(o, new[] { value });
					break;
			}
		}
	}
}
