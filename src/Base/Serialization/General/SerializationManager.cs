using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Base.Core;
using Base.Serialization.Streams;
using Base.Utils;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Base.Serialization.General
{
	public class SerializationWriter : IDisposable
	{
		public Serializer Serializer { get; }
		public WriteStream WriteStream { get; protected set; }
		
		private Queue<WriteQueueEntry> _toWrite = new Queue<WriteQueueEntry>();
		/// <summary>
		/// Identity of an object is decided by this dictionary's default equality, so two distinct
		/// objects that compare equal share one ID and are written once.
		/// </summary>
		private Dictionary<object, int> _object2ID = new Dictionary<object, int>();
		private TypeDataStore _typeData = new TypeDataStore();

		/// <summary>
		/// ID 0 stands for a null reference; real IDs start at 1, so no object ever receives it.
		/// </summary>
		const int _invalidID = 0;
		private struct WriteQueueEntry { public object Obj; public bool TopLevel; }

		// sections can depend on multiple different sections, ie we can have multiple references
		private int _currentSeparateID = -1;
		/// <summary>
		/// Maps the ID of the object being written to the IDs it references; both ends feed the
		/// create order, so each key's values are placed before it.
		/// </summary>
		private MultiDictionary<int, int> _dependsOnIDs = new MultiDictionary<int, int>(null);
		
		private int _nextID = 1; // sometimes we modify _nextID during read, so cant use 0
		private static int[] _noIDs = new int[0];
		
		public SerializationWriter(Serializer serializer)
		{
			Serializer = serializer;
		}

		public void Init(WriteStream stream)
		{
			WriteStream = stream;
			// The root section stays open until Dispose closes it, so every Write call must finish
			// before disposal.
			WriteStream.OpenSection(withIDs: true);
			WriteStream.WriteKey(SerializationID.VersionKey);
			WriteStream.Write(1);
		}

		public void Dispose()
		{
			WriteStream.CloseSection();
			WriteStream.Dispose();
		}

		int GetNextID()
		{
			return _nextID++;
		}

		public IEnumerator<NextUpdate> Write(string sectionName, IEnumerable<object> objects, TimeSlice slice)
		{
			var sectionId = SerializationID.GetID(sectionName);
			return Write(sectionId, objects, slice);
		}
		
		public IEnumerator<NextUpdate> Write(SerializationID sectionId, IEnumerable<object> objects, TimeSlice slice)
		{
			foreach (var obj in objects)
			{
				AddToQueueAndGetID(obj, true, false);
			}

			yield return Timing.Current.Call(WriteQueue(sectionId, slice));

			// State is cleared only after the whole section is written; IDs keep counting, so a
			// later section never reuses an ID from an earlier one.
			_dependsOnIDs.Clear();
			_object2ID.Clear();
			_typeData.Clear();
		}

		// this is awkward - we want to find out whether the object is already serialized (or queued) - if so,
		// return the existing id, otherwise create a new id for it and queue it
		// a dictionary rather than list because hashes should be fast even for huge numbers of objects
		internal int AddToQueueAndGetID(object obj, bool topLevel, bool trackDependency)
		{
			if (obj == null) return _invalidID;

			// An object seen before keeps its first ID and its first TopLevel flag; it is never
			// queued twice.
			if (!_object2ID.TryGetValue(obj, out var id))
			{
				id = GetNextID();
				_object2ID.Add(obj, id);
				_toWrite.Enqueue(new WriteQueueEntry { Obj = obj, TopLevel = topLevel });
			}

			// Recorded even for objects already written, so each reference from the current object
			// still orders creation.
			if (trackDependency)
			{
				_dependsOnIDs.Add(_currentSeparateID, id);
			}

			return id;
		}

		// write all in the queue
		IEnumerator<NextUpdate> WriteObjects(TimeSlice slice)
		{
			WriteStream.OpenSection();
			
			while (_toWrite.Count > 0)
			{
				// Yields between objects only, never inside one, so a single large object can
				// still overrun the time slice.
				if (slice.IsElapsed)
				{
					yield return NextUpdate.NextFrame;
					slice.Restart();
				}

				var entry = _toWrite.Dequeue();
				// The queue holds only objects already added to the dictionary, so this lookup
				// cannot miss.
				var id = _object2ID[entry.Obj];

				var serializationType = Serializer.GetSerializationType(entry.Obj.GetType());
				

				WriteStream.OpenSection(withIDs: true);
				WriteStream.WriteKey(SerializationID.ObjectIDKey);
				WriteStream.Write(id);
				WriteStream.WriteKey(SerializationID.TopLevelKey);
				WriteStream.Write(entry.TopLevel);
				
				// Set before writing the value so every reference found inside it is recorded as a
				// dependency of this object; reset to -1 once the queue is empty.
				_currentSeparateID = id;

				WriteStream.WriteKey(SerializationID.ObjectValueKey);
				
				// Writing the value may enqueue newly referenced objects, which lengthens the loop
				// until every reachable object has been written exactly once.
				serializationType.Write(entry.Obj, this, forceWriteByValue: true);

				WriteStream.CloseSection();
			}
			_currentSeparateID = -1;

			WriteStream.CloseSection();
		}

		void WriteTypes()
		{
			WriteStream.OpenSection();
			var typeSerType = Serializer.GetSerializationType(typeof(TypeData));
			foreach (var typeData in _typeData.TypeId2Data.Values)
			{
				typeSerType.Write(typeData, this, forceWriteByValue: true);
			}
			WriteStream.CloseSection();
		}

		IEnumerable<int> PrecedingIDs(int id)
		{
			var list = _dependsOnIDs.GetList(id);
			// An ID with no recorded dependencies yields an empty sequence rather than null.
			return list ?? _noIDs as IEnumerable<int>;
		}

		void WriteCreateOrder()
		{
			// Objects that neither reference nor are referenced by anything are absent here and do
			// not appear in the create order.
			var list = _dependsOnIDs.Keys.Concat(_dependsOnIDs.Values).Distinct().ToList();
			
			var sorted = TopologicalSorter.SortPreceding(list, PrecedingIDs);
			
			WriteStream.OpenSection();
			foreach (var id in sorted)
			{
				WriteStream.Write(id);
			}
			WriteStream.CloseSection();
		}

		IEnumerator<NextUpdate> WriteQueue(SerializationID sectionId, TimeSlice slice)
		{
			// ensure the TypeData class (and TypeData.Type class) are registered before beginning
			// to ensure this don't perfomr an AddToQueue
			// this is needed because we manage the Types section on load and expect these types in there,
			// simplifies some things. Perf-wise it's not that important because there are fewer than say 1000 types
			// we write in any dataset; not so many per object.
			{
				// Registers the TypeData type up front so that writing the Types section later
				// adds no new type entry while its values are being iterated.
				var typeSerType = Serializer.GetSerializationType(typeof(TypeData));
				_typeData.GetTypeData(typeSerType);
			}

			WriteStream.WriteKey(sectionId);
			WriteStream.OpenSection(withIDs: true);

			{
				WriteStream.WriteKey(SerializationID.ObjectsKey);
				yield return Timing.Current.Call(WriteObjects(slice));
			}
			
			// the create order is a list of the top preceding IDs that a recursive read can
			// process in order to correctly instantiate all objects
			{
				WriteStream.WriteKey(SerializationID.CreateOrderKey);
				WriteCreateOrder();
			}

			// Types are written in one go after this check; the create order and type records are
			// not split across frames.
			if (slice.IsElapsed)
			{
				yield return NextUpdate.NextFrame;
				slice.Restart();
			}

			{
				WriteStream.WriteKey(SerializationID.TypesKey);
				// At the moment it's better to do this at the end, so that it doesn't need a section,
				// so we can efficeintly add to it during serialization, rather than needing a new section and
				// closing continuously
				// We might prefer to put this first though
				WriteTypes();
			}

			WriteStream.CloseSection();
		}

		public void WriteType(SerializationType serType)
		{
			var typeData = _typeData.GetTypeData(serType);
			// Only the numeric type ID goes into the object; its full record is added to the Types
			// section written at the end.
			WriteStream.Write(typeData.Id);
		}
		
	}
	
	[AttributeUsage(AttributeTargets.Method)]
	public class SerializeCallbackAttribute : Attribute
	{
		public SerializationCallback Kind;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class SerializeCustomCreateAttribute : Attribute
	{
		public bool CanFail;
	}
	
		
	public class SerializedObjectData : IDisposable
	{
		private readonly ReadStream.Section _streamSection;
		private readonly ReadStream.Section _initialSection;
		
		public SerializationType SerializationType { get; }
		public TypeData SerializedTypeData { get; }

		public int SerializedVersion => SerializedTypeData.Version;

		public Serializer Serializer => SerializationType.Serializer;

		private readonly SerializationReader _reader;

		public SerializedObjectData(SerializationType serializationType, TypeData serTypeData, ReadStream.Section streamSection, SerializationReader reader)
		{
			_streamSection = streamSection;
			SerializationType = serializationType;
			SerializedTypeData = serTypeData;
			_reader = reader;
			
			// move the stream to our section. When we're done, write the previous section back out
			_initialSection = _reader.ReadStream.CurrentSection;
			// Switches the shared stream to this object's section; Dispose must be called to
			// restore the previous one, or later reads continue in the wrong section.
			_reader.ReadStream.SetSection(_streamSection);
		}
		
		public void Dispose()
		{
			_reader.ReadStream.SetSection(_initialSection);
		}

		// returns false if not found
		public bool ReadMember(out object memberVal, Type memberType, string memberName)
		{
			// this is a bit inefficient, could cache the result (and guess its going to be the same type as last time anyway)
			var serType = Serializer.GetSerializationType(memberType);

			// if the correct name is present, great
			// most things will be in the right place
			var id = SerializationID.GetID(memberName);
			_reader.ReadStream.ReadKey(id);

			memberVal = null;
			// memberVal starts as null, so the type's Read creates the value rather than filling
			// an existing one.
			return serType.Read(ref memberVal, _reader);
		}

		public bool ReadMember<T>(out T memberVal, params string[] memberNames)
		{
			memberVal = default(T);
			// Names are tried in order, so the current name should come before any PreviousNames;
			// the first one that reads successfully wins.
			foreach (var name in memberNames)
			{
				if (ReadMember(out var val, typeof(T), name))
				{
					memberVal = (T)val;
					return true;
				}
			}

			return false;
		}
	}
	
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SerializeMemberAttribute : Attribute
	{
		/// <summary>
		/// A list of member names that are no longer used, but can contain some values to support previous saves
		/// Allows us to remap fields that were once public and used for serialization to properties for backwards compatibility
		/// </summary>
		public string[] PreviousNames;
		
		public SerializeMode SerializeMode = SerializeMode.ReadWrite;
		
		public bool HasDefaultValue { get; private set; }
		private object _defaultValue;

		public object DefaultValue
		{
			get => _defaultValue;
			set
			{
				// Assigning any value, null included, marks a default as present.
				HasDefaultValue = true;
				_defaultValue = value;
			}
		}

		public MethodInfo GetValueMethod;
		public MethodInfo SetValueMethod;
		
		public bool IsFunctionProperty =>
			// for now it seems the simplest way to tell: our serialized field or property is a function
			GetValueMethod != null;
	}
	
	internal class MemberAttributeNameComparer : IEqualityComparer<SerializeMemberAttribute>
	{
		public static MemberAttributeNameComparer Instance = new MemberAttributeNameComparer();
		
		/// <summary>
		/// Compares only the getter names, so both attributes must have GetValueMethod set or this
		/// throws.
		/// </summary>
		public bool Equals(SerializeMemberAttribute x, SerializeMemberAttribute y) =>
			x.GetValueMethod.Name == y.GetValueMethod.Name;


		public int GetHashCode(SerializeMemberAttribute obj) =>
			obj.GetValueMethod.Name.GetHashCode();
	}
}
