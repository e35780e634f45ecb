using System.Collections.Generic;

namespace Base.Serialization.General
{
	/// <summary>
	/// The type records of one serialized data set, by id and by serialization type. Writing
	/// gives each new type the next id; reading adds the records found in the data.
	/// </summary>
	public class TypeDataStore
	{
		public readonly Dictionary<int, TypeData> TypeId2Data = new Dictionary<int, TypeData>();
		private readonly Dictionary<SerializationType, TypeData> _bySerType = new Dictionary<SerializationType, TypeData>();
		private int _nextId;

		public TypeData GetTypeData(SerializationType serType)
		{
			if (!_bySerType.TryGetValue(serType, out TypeData typeData))
			{
				typeData = new TypeData(serType) { Id = _nextId };
				AddTypeData(typeData);
			}
			return typeData;
		}

		public void AddTypeData(TypeData typeData)
		{
			TypeId2Data[typeData.Id] = typeData;
			if (typeData.SerializationType != null)
			{
				_bySerType[typeData.SerializationType] = typeData;
			}
			if (typeData.Id >= _nextId)
			{
				_nextId = typeData.Id + 1;
			}
		}

		public void Clear()
		{
			TypeId2Data.Clear();
			_bySerType.Clear();
			_nextId = 0;
		}
	}
}
