/*
 * Interns key names so that each distinct string maps to one shared SerializationID, which lets
 * ids be compared by reference and created implicitly from strings. GetID looks the name up, and
 * only on a miss does it create and store a new instance.
 */
using System.Collections.Generic;

namespace Base.Serialization.Streams
{
	/// <summary>
	/// Unique string object that corresponds to a Json data object key.
	/// </summary>
	public sealed class SerializationID
	{
		/// <summary>
		/// Declared before the predefined keys because static initializers run in text order, and
		/// the keys below call GetID, which needs this dictionary already built.
		/// </summary>
		private static Dictionary<string, SerializationID> _ids = new Dictionary<string, SerializationID>();

		public static readonly SerializationID VersionKey = GetID("Version");
		public static readonly SerializationID ContentsKey = GetID("Contents");
		public static readonly SerializationID ObjectsKey = GetID("Objects");
		public static readonly SerializationID CreateOrderKey = GetID("CreateOrder");
		public static readonly SerializationID TypesKey = GetID("Types");
		public static readonly SerializationID TypeKey = GetID("#Type");
		public static readonly SerializationID EnumNameKey = GetID("EnumName");
		public static readonly SerializationID EnumValueKey = GetID("EnumValue");
		public static readonly SerializationID BoxedValueKey = GetID("BoxedValue");
		public static readonly SerializationID ObjectIDKey = GetID("ObjectID");
		public static readonly SerializationID ObjectValueKey = GetID("ObjectValue");
		public static readonly SerializationID CollectionValuesKey = GetID("CollectionValues");
		public static readonly SerializationID TopLevelKey = GetID("TopLevel");


		public static SerializationID GetID(string name)
		{
			SerializationID id;
			if (!_ids.TryGetValue(name, out id))
			{
				id = new SerializationID() { Name = name };
				_ids.Add(name, id);
			}
			return id;
		}

		public string Name { get; private set; }

		public static implicit operator SerializationID(string name) => GetID(name);
	}
}
