/*
 * Describes how one runtime type is written to and read from a keyed section stream. Init
 * classifies the type as basic, enum, array, collection or plain object, resolves element and
 * member types through the owning Serializer, collects callbacks from the type and its
 * serializable base types, and picks a matching write and read delegate. Write sends embedded
 * values inline and other objects as reference IDs queued on the writer. Read paths open a
 * section, read a type key, create the instance (directly, boxed, or through a custom create
 * method fed with member values) and fill members. They close what they opened even after a
 * failure, and they defer post-read callbacks to the reader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Base.Serialization.Streams;
using Base.Utils;
using Base.Utils.Dbg;
using JetBrains.Annotations;
using Dbg = Base.Utils.Dbg;

namespace Base.Serialization.General
{
	public class SerializationType
	{
		/// <summary>
		/// The runtime type this descriptor covers; set once in the constructor and used by every
		/// later lookup.
		/// </summary>
		public Type Type;
		/// <summary>
		/// True when values are written inline instead of as a reference ID; decided in Init and
		/// checked first by Write.
		/// </summary>
		public bool IsEmbedded;
		public bool IsBasic;
		public bool IsEnum;
		public bool IsCollection;
		public bool IsArray;
		[CanBeNull]
		public Serializer Serializer;
		[CanBeNull]
		public SerializeTypeAttribute SerializeTypeAttribute;

		/// <summary>
		/// Falls back to 0 when the type has no serialize attribute.
		/// </summary>
		public int Version => SerializeTypeAttribute?.Version ?? 0;

		/// <summary>
		/// Set in InitCallbacks; when present, ReadTypeAndCreateInstance builds instances through
		/// it instead of Activator.
		/// </summary>
		public MethodDelegate CustomCreateMethod { get; protected set; }

		public bool HasCustomCreate => CustomCreateMethod != null;

		/// <summary>
		/// Filled as an out value by GetTypeCustomCreateMethod; when true, a custom create that
		/// returns null still counts as success.
		/// </summary>
		public bool CreateCanFail;
		[CanBeNull]
		public MethodDelegate PreWriteCallback;
		[CanBeNull]
		public MethodDelegate PostReadCallback;
		[CanBeNull]
		public MethodDelegate ShouldSerializeMemberCallback;
		/// <summary>
		/// This type and its serializable base types that declare at least one callback, in the
		/// order produced by the topological sort; the callback and ShouldWriteMember loops walk
		/// this list.
		/// </summary>
		List<SerializationType> _callbackTypes;

		/// <summary>
		/// Serialized fields, properties and function properties in discovery order; writing and
		/// reading walk them in this same order.
		/// </summary>
		readonly List<SerializationMember> _members = new List<SerializationMember>();
		[CanBeNull]
		public SerializationType ElementType;
		/// <summary>
		/// The Add(element) method of the generic collection interface, invoked by reflection for
		/// each element read back.
		/// </summary>
		[CanBeNull]
		public MethodInfo CollectionAddMethod;
		/// <summary>
		/// Members whose values become the custom create arguments, in parameter-name order; null
		/// when there is no custom create.
		/// </summary>
		List<SerializationMember> _customCreateParams;

		/// <summary>
		/// Chosen once in Init by GetWriteDelegate/GetReadDelegate so each Write or Read call skips
		/// reclassification.
		/// </summary>
		WriteDelegate _writeValue;
		ReadDelegate _readValue;

		public SerializationType(Type type)
		{
			Type = type;
		}

		[UsedImplicitly]
		public static readonly Dictionary<Type, TypeDelegates> BasicTypeDelegates = new Dictionary<Type, TypeDelegates>
		{
			{ typeof(bool/*   */), new TypeDelegates{ Write = WriteBool   , Read = ReadBool    } },
			{ typeof(byte/*   */), new TypeDelegates{ Write = WriteByte   , Read = ReadByte    } },
			{ typeof(sbyte/*  */), new TypeDelegates{ Write = WriteSByte  , Read = ReadSByte   } },
			{ typeof(char/*   */), new TypeDelegates{ Write = WriteChar   , Read = ReadChar    } },
			{ typeof(short/*  */), new TypeDelegates{ Write = WriteShort  , Read = ReadShort   } },
			{ typeof(ushort/* */), new TypeDelegates{ Write = WriteUShort , Read = ReadUShort  } },
			{ typeof(int/*    */), new TypeDelegates{ Write = WriteInt    , Read = ReadInt     } },
			{ typeof(uint/*   */), new TypeDelegates{ Write = WriteUInt   , Read = ReadUInt    } },
			{ typeof(long/*   */), new TypeDelegates{ Write = WriteLong   , Read = ReadLong    } },
			{ typeof(ulong/*  */), new TypeDelegates{ Write = WriteULong  , Read = ReadULong   } },
			{ typeof(float/*  */), new TypeDelegates{ Write = WriteFloat  , Read = ReadFloat   } },
			{ typeof(double/* */), new TypeDelegates{ Write = WriteDouble , Read = ReadDouble  } },
			{ typeof(string/* */), new TypeDelegates{ Write = WriteString , Read = ReadString  } },
		};

		/// <summary>
		/// Must run before the type is used for writing or reading, since the delegates, members
		/// and callbacks are only filled here. Other SerializationTypes are requested from the
		/// serializer for element, base and member types along the way.
		/// </summary>
		public void Init(Serializer serializer)
		{
			Serializer = serializer;
			SerializeTypeAttribute = serializer.GetTypeSerializeAttribute(Type);
			IsBasic = Serializer.IsBasicType(Type);
			IsEnum = Type.IsEnum;

			IsArray = Serializer.IsSerializeableArray(Type);
			IsCollection = Serializer.IsSerializeableCollection(Type);

			// Value types, basic types, enums, arrays and collections are always written inline;
			// other classes are written inline only if their attribute sets Embedded, otherwise as
			// references.
			if (Type.IsValueType || IsBasic || IsEnum || IsArray || IsCollection)
			{
				IsEmbedded = true;
			}
			else
			{
				IsEmbedded = SerializeTypeAttribute?.Embedded ?? false;
			}

			if (IsArray)
			{
				var elemType = Type.GetElementType();
				ElementType = serializer.GetSerializationType(elemType);
			}
			else if (IsCollection)
			{
				// For a collection, the element type is the generic argument of its collection
				// interface, e.g. ICollection<int> gives int and Add(int).
				var collType = Serializer.GetCollectionInterfaceType(Type);
				var elemType = collType.GetGenericArguments()[0];
				ElementType = serializer.GetSerializationType(elemType);
				CollectionAddMethod = collType.GetMethod("Add", new[]{elemType});
			}
			
			// Callbacks are gathered before the delegates and members are set up; InitMembers must
			// come before InitCustomCreate, which looks members up by name.
			InitCallbacks();
			
			_writeValue = GetWriteDelegate();
			_readValue = GetReadDelegate();

			InitMembers();
			InitCustomCreate();
		}

		bool HasCallbacks => PreWriteCallback != null ||
		                     PostReadCallback != null ||
		                     ShouldSerializeMemberCallback != null;

		void InitCallbacks()
		{
			CustomCreateMethod   = Serializer.GetTypeCustomCreateMethod(Type, out CreateCanFail);
			Serializer.GetTypeCallbacks(Type, ref PreWriteCallback, ref PostReadCallback, ref ShouldSerializeMemberCallback);

			// The list holds the type itself followed by all its base types, so callbacks declared
			// on ancestors are also found.
			var inheritBaseTypes = Type.AsEnumerable().Concat(ReflectionHelper.GetBaseTypes(Type)).ToList();
			// Base types that are not serializable or declare no callbacks are dropped, so the
			// callback loops only visit types that contribute something.
			_callbackTypes       = TopologicalSorter.SortPreceding(inheritBaseTypes, t => ReflectionHelper.GetBaseTypes(t))
				                       .Where(t => Serializer.IsSerializeableType(t))
				                       .Select(t => Serializer.GetSerializationType(t))
				                       .Where(t => t.HasCallbacks)
				                       .ToList();
		}
		void InitMembers()
		{
			var serializeMembers = Serializer.GetSerializedMembers(Type);
			foreach (var serializeMember in serializeMembers)
			{
				// A member is either a field or a property; anything that is not a FieldInfo is
				// cast to PropertyInfo to get its declared type.
				var fieldType = (serializeMember.MemberInfo as FieldInfo)?.FieldType
				                ?? ((PropertyInfo)serializeMember.MemberInfo).PropertyType;
				var memberType = Serializer.GetSerializationType(fieldType);
				var serMember  = new SerializationMember(serializeMember.MemberInfo, memberType, serializeMember.MemberAttr);
				_members.Add(serMember);
			}
			// Function properties have no MemberInfo; their serialized type comes from the return
			// type of their getter method.
			var properties = Serializer.GetFunctionProperties(Type);
			foreach (var property in properties)
			{
				var memberType = Serializer.GetSerializationType(property.GetValueMethod.ReturnType);
				var serMember = new SerializationMember(null, memberType, property);
				_members.Add(serMember);
			}
		}
		void InitCustomCreate()
		{
			// Without a custom create method there are no create parameters, and
			// _customCreateParams stays null.
			if (!HasCustomCreate)
			{
				return;
			}
			var customCreateParamInfo = CustomCreateMethod.Method.GetParameters().First();
			// Each parameter name is matched to the member with the same OwnName, and that member
			// is flagged IsCreateParam so its writes carry insideCreateParam.
			_customCreateParams       = Serializer.CustomCreateParameterNames(CustomCreateMethod.Method)
				                            .Select(p =>
				                            {
					                            var serMem = _members.Find(m=>m.OwnName==p);
					                            if (serMem!=null) serMem.IsCreateParam = true;
					                            return serMem;
				                            })
				                            .ToList();
		}

		WriteDelegate GetWriteDelegate()
		{
			// Arrays and collections share one writer, but reading splits them because arrays are
			// filled by index and collections through Add.
			if (IsBasic)      return BasicTypeDelegates[Type].Write;
			if (IsEnum)       return WriteEnum;
			if (IsArray || IsCollection)  return WriteCollection;
			return WriteObject;
		}
		ReadDelegate GetReadDelegate()
		{
			if (IsBasic)                 return BasicTypeDelegates[Type].Read;
			if (IsEnum)                  return ReadEnum;
			if (IsArray)                 return ReadArray;
			if (IsCollection)            return ReadCollection;
			return ReadObject;
		}

		/// <summary>
		/// Builds the argument array for the custom create method: slot 0 holds a
		/// SerializedObjectData for the current section and slots 1..n hold member values. Two
		/// parameter names give an array of three.
		/// </summary>
		bool CustomCreateObject([NotNull]out object o, SerializationReader reader)
		{
			o               = null;
			var customCreateParams = new object[_customCreateParams.Count+1];
			using (var obj = new SerializedObjectData(this, reader.GetTypeData(this), reader.ReadStream.CurrentSection, reader))
			{
				customCreateParams[0] = obj;
				for (var i = 0; i < _customCreateParams.Count; i++)
				{
					var createParam = _customCreateParams[i];
					// A create parameter that cannot be read by any of its names or a default
					// aborts creation with false, leaving o null.
					if (!ReadMember(createParam,
						out var createValue, reader))
					{
						return false;
					}

					customCreateParams[1 + i] = createValue;
				}

				// The SerializedObjectData passed in slot 0 is disposed when the using block ends,
				// right after the create method returns.
				o = CustomCreateMethod.Invoke(customCreateParams);
			}
			// A null result counts as failure unless the create method is marked as allowed to
			// fail.
			return o != null || CreateCanFail;
		}

		/// <summary>
		/// Reads the type key, checks the stored type against expectedType, and creates an instance
		/// only when the caller passes none. A null expectedType accepts any stored type. An
		/// existing object of a different type is kept, with a warning.
		/// </summary>
		static bool ReadTypeAndCreateInstance(ref object o, out SerializationType objSerType, SerializationReader reader, Type expectedType)
		{
			objSerType = null;
			reader.ReadStream.ReadKey(SerializationID.TypeKey);
			var res = reader.ReadType(out objSerType);
			if (!res)
			{
				return false;
			}

			if (expectedType == null || expectedType.IsAssignableFrom(objSerType.Type))
			{
				if (o == null)
				{
					// Basic and enum values are read straight from the boxed value key, since they
					// cannot be created empty and filled in later.
					if (objSerType.IsBasic || objSerType.IsEnum)
					{
						res = objSerType.ReadBoxed(out o, reader);
					}
					else if (objSerType.HasCustomCreate)
					{
						res = objSerType.CustomCreateObject(out o, reader);
					}
					else
					{
						// The true argument lets Activator use a non-public parameterless
						// constructor.
						o = Activator.CreateInstance(objSerType.Type, true);
					}
				} else if (o.GetType() != objSerType.Type)
				{
					Dbg.Diag.LogWarning($"Warning! Serialization type reader: created object \"{o}\" of type \"{o.GetType().Name}\" was serialized as \"{objSerType.Type.Name}\".", o);
				}
			}
			else
			{
				// A stored type that cannot be assigned to the expected type fails the read, but
				// the caller still closes its section.
				Dbg.Diag.LogError($"Serialization type reader: created object \"{o}\" of type \"{expectedType.Name}\" was serialized as \"{objSerType.Type.Name}\".", o);
				res = false;
			}
			return res;
		}
		/// <summary>
		/// Top-level entry for reading an object written with a type key and no expected type.
		/// </summary>
		public static bool CreateObject(out object o, out SerializationType objSerType, SerializationReader reader)
		{
			o        = null;
			objSerType = null;
			if (!reader.ReadStream.OpenSection(true))
			{
				return false;
			}
			// The non-short-circuit & makes CloseSection run even when type reading fails, so the
			// stream stays on the section boundary.
			var res = ReadTypeAndCreateInstance(ref o, out objSerType, reader, null) & reader.ReadStream.CloseSection();
			return res;
		}

		/// <summary>
		/// forceWriteByValue writes even non-embedded types inline instead of as a reference. The
		/// pre-write callbacks run here only on the inline path.
		/// </summary>
		public void Write(object o, SerializationWriter writer, bool forceWriteByValue=false, bool insideCreateParam = false)
		{
			if (forceWriteByValue || IsEmbedded)
			{
				InvokePreWrite(o);
				// A forced basic or enum value is wrapped with a type key, so the reader can
				// recreate it through ReadTypeAndCreateInstance and ReadBoxed.
				if (forceWriteByValue && (IsBasic || IsEnum))
				{
					WriteBoxed(o, writer, insideCreateParam);
					return;
				}
				_writeValue(this, o, writer, insideCreateParam);
				
				return;
			}
			// Non-embedded objects are written as an ID; the writer queues the object itself.
			WriteReference(this, o, writer, insideCreateParam);
		}

		public bool Read(ref object o, SerializationReader reader)
		{
			// A basic or enum value that has already been supplied, for example by ReadBoxed, is
			// taken as the result and nothing more is consumed from the stream.
			if (IsBasic || IsEnum)
			{
				if (o != null)
				{
					return true;
				}
			}

			var res = _readValue(this, ref o, reader);
			return res;
		}

		static void WriteBool(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (bool)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadBool(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out bool val);
			o = val;
			return res;
		}

		static void WriteByte(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (byte)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadByte(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out byte val);
			o = val;
			return res;
		}

		static void WriteSByte(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (sbyte)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadSByte(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out sbyte val);
			o = val;
			return res;
		}

		static void WriteChar(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (char)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadChar(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out char val);
			o = val;
			return res;
		}

		static void WriteShort(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (short)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadShort(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out short val);
			o = val;
			return res;
		}

		static void WriteUShort(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (ushort)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadUShort(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out ushort val);
			o = val;
			return res;
		}

		static void WriteInt(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (int)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadInt(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out int val);
			o = val;
			return res;
		}

		static void WriteUInt(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (uint)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadUInt(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out uint val);
			o = val;
			return res;
		}

		static void WriteLong(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (long)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadLong(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out long val);
			o = val;
			return res;
		}

		static void WriteULong(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (ulong)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadULong(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out ulong val);
			o = val;
			return res;
		}

		static void WriteFloat(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (float)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadFloat(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out float val);
			o = val;
			return res;
		}

		static void WriteDouble(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			var v = (double)o;
			writer.WriteStream.Write(v);
		}
		static bool ReadDouble(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.Read(out double val);
			o = val;
			return res;
		}

		static void WriteString(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			// A null string is written as the empty marker, which ReadString checks before reading
			// a value, so null survives a round trip.
			if (o == null)
			{
				writer.WriteStream.WriteEmpty();
			}
			else
			{
				writer.WriteStream.Write((string)o);
			}
		}
		static bool ReadString(SerializationType serType, ref object o, SerializationReader reader)
		{
			if (reader.ReadStream.ReadEmpty())
			{
				o = null;
				return true;
			}
			var res = reader.ReadStream.Read(out string val);
			o = val;
			return res;
		}

		static void WriteEnum(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			writer.WriteStream.OpenSection(true);
			var name = Enum.GetName(serType.Type, o);
			writer.WriteStream.WriteKey(SerializationID.EnumNameKey);
			writer.WriteStream.Write(name);
			writer.WriteStream.WriteKey(SerializationID.EnumValueKey);
			// The value is converted to int, so this expects an enum value that fits in an int; the
			// name is written first so reading can prefer it.
			writer.WriteStream.Write(Convert.ToInt32(o));
			writer.WriteStream.CloseSection();
		}
		static bool ReadEnum(SerializationType serType, ref object o, SerializationReader reader)
		{
			o = null;
			var res = reader.ReadStream.OpenSection(true);
			if (!res)
			{
				return false;
			}
			reader.ReadStream.ReadKey(SerializationID.EnumNameKey);
			res = reader.ReadStream.Read(out string name);
			if (res)
			{
				// The stored name is matched ignoring case. Enum.GetNames and Enum.GetValues list
				// members in the same order, so the index found selects the matching value.
				var nameIndex = Array.FindIndex(Enum.GetNames(serType.Type), s => s.Equals(name, StringComparison.OrdinalIgnoreCase));
				if (nameIndex >= 0)
				{
					o = Enum.GetValues(serType.Type).GetValue(nameIndex);
				}
			}
			// The numeric value key is read only when the name is missing or unknown.
			if (o == null)
			{
				reader.ReadStream.ReadKey(SerializationID.EnumValueKey);
				res = reader.ReadStream.Read(out int val);
				if (res)
				{
					o = val;
				}
			}
			// The section is closed whether or not either key was read, and its result is combined
			// into the return value.
			res &= reader.ReadStream.CloseSection();
			return res;
		}

		/// <summary>
		/// Wraps the collection in a section that holds the runtime type, the members of the
		/// collection object, and a nested unkeyed section with each element.
		/// </summary>
		static void WriteCollection(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			if (o == null)
			{
				writer.WriteStream.WriteEmpty();
				return;
			}
			writer.WriteStream.OpenSection(true);

			var coll0 = o;
			// The type key records the runtime type, which can be a subclass of the declared
			// collection type.
			var type  = writer.Serializer.GetSerializationType(o.GetType());
			writer.WriteStream.WriteKey(SerializationID.TypeKey);
			writer.WriteType(type);
			WriteMembers(o, writer, insideCreateParam);
			var coll = (System.Collections.IEnumerable)coll0;

			writer.WriteStream.WriteKey(SerializationID.CollectionValuesKey);
			writer.WriteStream.OpenSection(false);
			foreach (var value in coll)
			{
				writer.Serializer.ValidateSerializedObject?.Invoke(value, serType.Type, null);
				// Each element goes through the element type's Write, so elements are written
				// inline or as references according to that type.
				serType.ElementType.Write(value, writer, false, insideCreateParam);
			}
			writer.WriteStream.CloseSection();

			writer.WriteStream.CloseSection();
		}
		/// <summary>
		/// Reads back a collection written by WriteCollection; the empty marker yields null and
		/// counts as success.
		/// </summary>
		static bool ReadCollection(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.ReadEmpty();
			if (res)
			{
				o = null;
				return true;
			}
			res = reader.ReadStream.OpenSection(true);
			if (!res)
			{
				return false;
			}

			// The stored type must be assignable to this collection type; a failed or null
			// creation skips the values section.
			res = ReadTypeAndCreateInstance(ref o, out var objSerType, reader, serType.Type);
			if (res && o != null)
			{
				var valuesType = objSerType.ElementType;
				var addArgs    = new object[1];
				reader.ReadStream.ReadKey(SerializationID.CollectionValuesKey);
				res = reader.ReadStream.OpenSection(false);
				if (res)
				{
					// The element count is not stored, so elements are read until one fails to
					// read, which ends the loop.
					for (;;)
					{
						object elemVal = null;
						var elemRes    = valuesType.Read(ref elemVal, reader);
						if (!elemRes)
						{
							break;
						}
						addArgs[0] = elemVal;
						objSerType.CollectionAddMethod.Invoke(o, addArgs);
					}
					res &= reader.ReadStream.CloseSection();
				}
			}

			res &= reader.ReadStream.CloseSection();
			return res;
		}

		/// <summary>
		/// Reads an array into the instance created from the stored type; the number of elements
		/// read is bounded by the array's length.
		/// </summary>
		static bool ReadArray(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.ReadEmpty();
			if (res)
			{
				o = null;
				return true;
			}
			res = reader.ReadStream.OpenSection(true);
			if (!res)
			{
				return false;
			}

			res = ReadTypeAndCreateInstance(ref o, out var objSerType, reader, serType.Type);
			if (res)
			{
				var valuesType = objSerType.ElementType;
				if (o != null)
				{
					reader.ReadStream.ReadKey(SerializationID.CollectionValuesKey);
					res = reader.ReadStream.OpenSection(false);
					if (res)
					{
						var collection = (Array)o;
						var indices    = new int[collection.Rank];
						for (var i = 0; i < collection.Length; i++)
						{
							object elemVal = null;
							var elemRes    = valuesType.Read(ref elemVal, reader);
							if (!elemRes)
							{
								break;
							}
							collection.SetValue(elemVal, indices);
							// Advances the index like an odometer, with the last rank varying
							// fastest. For a 2x3 array the order is [0,0], [0,1], [0,2], then
							// [1,0], since index 2 reaches its upper bound, resets to 0, and
							// carries into rank 0.
							for (var r = collection.Rank - 1; r >= 0; r--)
							{
								var upperBound = collection.GetUpperBound(r);
								if (indices[r] < upperBound)
								{
									indices[r] += 1;
									break;
								}
								indices[r] = 0;
							}
						}
						res &= reader.ReadStream.CloseSection();
					}
				}
			}

			res &= reader.ReadStream.CloseSection();
			return res;
		}

		/// <summary>
		/// A null reference is written as the empty marker; otherwise only the ID from the writer's
		/// queue is written, under ObjectIDKey, which ReadObject resolves with GetObjectByID.
		/// </summary>
		static void WriteReference(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			if (o == null)
			{
				writer.WriteStream.WriteEmpty();
				return;
			}

			var refID = writer.AddToQueueAndGetID(o, false, insideCreateParam);
			writer.WriteStream.OpenSection(true);
			writer.WriteStream.WriteKey(SerializationID.ObjectIDKey);
			writer.WriteStream.Write(refID);
			writer.WriteStream.CloseSection();
		}
		/// <summary>
		/// Wraps a basic or enum value with its type key so it can be read without knowing the type
		/// in advance.
		/// </summary>
		void WriteBoxed(object o, SerializationWriter writer, bool insideCreateParam)
		{
			writer.WriteStream.OpenSection(true);
			writer.WriteStream.WriteKey(SerializationID.TypeKey);
			writer.WriteType(this);
			writer.WriteStream.WriteKey(SerializationID.BoxedValueKey);
			_writeValue(this, o, writer, insideCreateParam);
			writer.WriteStream.CloseSection();
		}
		/// <summary>
		/// Only the value key is read here; the type key was already read by
		/// ReadTypeAndCreateInstance, and the caller closes the section.
		/// </summary>
		bool ReadBoxed(out object o, SerializationReader reader)
		{
			o = null;
			reader.ReadStream.ReadKey(SerializationID.BoxedValueKey);
			var res = _readValue(this, ref o, reader);
			return res;
		}

		/// <summary>
		/// Asks the ShouldSerializeMember callbacks, walking _callbackTypes from last to first. The
		/// first result other than None decides; when every callback returns None, or there are
		/// none, the member is written.
		/// </summary>
		bool ShouldWriteMember(object o, SerializationMember member)
		{
			for (var i = _callbackTypes.Count - 1; i >= 0; i--)
			{
				var baseType = _callbackTypes[i];
				var callback = baseType.ShouldSerializeMemberCallback;
				if (callback == null)
				{
					continue;
				}
				NullableBoolStates res;
				if (callback.Method.IsStatic)
				{
					res = (NullableBoolStates) callback.Invoke(o, member);
				}
				else
				{
					res = (NullableBoolStates) callback.InvokeOnTarget(o, member);
				}
				if (res != NullableBoolStates.None)
				{
					return res.ToBool();
				}
			}

			return true;
		}
		
		/// <summary>
		/// Members come from the runtime type of o, not the declared type, so fields added by a
		/// subclass are also written.
		/// </summary>
		static void WriteMembers(object o, SerializationWriter writer, bool insideCreateParam)
		{
			var objSerType = writer.Serializer.GetSerializationType(o.GetType());
			foreach (var member in objSerType._members)
			{
				if (!objSerType.ShouldWriteMember(o, member))
				{
					continue;
				}
				var memberValue = member.GetValue(o);
				writer.Serializer.ValidateSerializedObject?.Invoke(memberValue, objSerType.Type, member.MemberInfo);
				// Members are always written under their first name; the other names are only
				// tried when reading.
				writer.WriteStream.WriteKey(member.Names[0]);
				// Once a create parameter is entered, insideCreateParam stays true for everything
				// written beneath it.
				member.SerializationType.Write(memberValue, writer, false, insideCreateParam || member.IsCreateParam);

			}
		}

		static void WriteObject(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam)
		{
			if (o == null)
			{
				writer.WriteStream.WriteEmpty();
				return;
			}
			writer.WriteStream.OpenSection(true);
			var type = writer.Serializer.GetSerializationType(o.GetType());
			writer.WriteStream.WriteKey(SerializationID.TypeKey);
			writer.WriteType(type);
			WriteMembers(o, writer, insideCreateParam);

			writer.WriteStream.CloseSection();
		}

		/// <summary>
		/// Tries each of the member's names in turn and returns the first value read successfully,
		/// resetting o before each try. When no name reads, the member's default value is used if
		/// it has one; otherwise false is returned.
		/// </summary>
		static bool ReadMember([NotNull]SerializationMember member, out object o, SerializationReader reader)
		{
			o = null;
			foreach (var name in member.Names)
			{
				o = null;
				reader.ReadStream.ReadKey(name);
				if (member.SerializationType.Read(ref o, reader))
				{
					return true;
				}
			}

			if (member.HasDefaultValue)
			{
				o = member.DefaultValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads an object either as a reference ID or as a full inline section. When the caller
		/// passes an existing object, the ID step is skipped and the members are read into that
		/// object.
		/// </summary>
		static bool ReadObject(SerializationType serType, ref object o, SerializationReader reader)
		{
			var res = reader.ReadStream.ReadEmpty();
			if (res)
			{
				o = null;
				return true;
			}
			res = reader.ReadStream.OpenSection(true);
			if (!res)
			{
				return false;
			}
			var isSetObj = false;
			if (o == null)
			{
				reader.ReadStream.ReadKey(SerializationID.ObjectIDKey);
				// A readable ObjectIDKey means the object was written by WriteReference, so it is
				// looked up by ID and no members are read.
				isSetObj = reader.ReadStream.Read(out int id);
				if (isSetObj)
				{
					o = reader.GetObjectByID(id);
				}
			}

			if (!isSetObj)
			{
				res = ReadTypeAndCreateInstance(ref o, out var objSerType, reader, serType.Type);
				if (res)
				{
					foreach (var member in objSerType._members)
					{
						// Members that cannot be set, or that fail to read under every name with
						// no default, keep the value the new instance already has.
						if (member.CanSetValue && ReadMember(member, out var val, reader))
						{
							member.SetValue(o, val);
						}
					}
					// Post-read callbacks are queued on the reader instead of run at once.
					objSerType.SchedulePostRead(o, reader);
				}
			}
			res &= reader.ReadStream.CloseSection();
			return res;
		}

		bool HasPostReadCallback()
		{
			foreach (var baseType in _callbackTypes)
			{
				if (baseType.PostReadCallback != null)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Captures the current stream section with the object, so the callback can reach this
		/// object's data after reading moves on.
		/// </summary>
		void SchedulePostRead(object o, SerializationReader reader)
		{
			if (!HasPostReadCallback())
			{
				return;
			}
			var postReadData = new SerializationReader.PostReadData{Obj = o, StreamSection = reader.ReadStream.CurrentSection};
			reader.SchedulePostReadCallback(postReadData);
		}
		/// <summary>
		/// Runs each PreWrite callback in _callbackTypes order. Static callbacks take the object as
		/// an argument; the others are invoked through InvokeOnTarget.
		/// </summary>
		public void InvokePreWrite(object o)
		{
			foreach (var baseType in _callbackTypes)
			{
				var callback = baseType.PreWriteCallback;
				if (callback == null)
				{
					continue;
				}

				if (callback.Method.IsStatic)
				{
					callback.Invoke(o);
				}
				else
				{
					callback.InvokeOnTarget(o);
				}
			}
		}

		/// <summary>
		/// Runs PostRead callbacks in the same order as InvokePreWrite, passing the object's
		/// serialized data along with it.
		/// </summary>
		public void InvokePostRead(object o, SerializedObjectData serObj)
		{
			foreach (var baseType in _callbackTypes)
			{
				var callback = baseType.PostReadCallback;
				if (callback == null)
				{
					continue;
				}
				if (callback.Method.IsStatic)
				{
					callback.Invoke(o, serObj);
				}
				else
				{
					callback.InvokeOnTarget(o, serObj);
				}
			}
		}

		/// <summary>
		/// Builds a string of ind tabs, e.g. 2 gives two tab characters.
		/// </summary>
		string Indent(int ind)
		{
			string res = string.Empty;
			for (int t = 0; t < ind; t++)
			{
				res += "\t";
			}

			return res;
		}
		/// <summary>
		/// Dumps the type's classification, attributes, callbacks and members as nested braces. ind
		/// is raised before and lowered after each block, so every opening line has a closing brace
		/// at the same depth.
		/// </summary>
		public void WriteDebugInfo(TextWriter writer)
		{
			int ind = 0;

			string typeKind;
			// Enums and structs are not classes, so the IsClass test cannot catch them before
			// their own branches.
			if (Type.IsClass)
			{
				typeKind = "class";
			}
			else if (Type.IsInterface)
			{
				typeKind = "interface";
			}
			else if (Type.IsEnum)
			{
				typeKind = "enum";
			}
			else if (Type.IsValueType)
			{
				typeKind = "struct";
			}
			else
			{
				typeKind = "type";
			}
			writer.WriteLine($"{typeKind} {Type.FullName} {{");

			string indent = Indent(++ind);
			writer.WriteLine(indent + $"TypeAttributes {{");
			indent = Indent(++ind);
			writer.WriteLine($"{indent}IsEmbedded: {IsEmbedded}");
			writer.WriteLine($"{indent}IsBasic: {IsBasic}");
			writer.WriteLine($"{indent}IsEnum: {IsEnum}");
			writer.WriteLine($"{indent}IsCollection: {IsCollection}");
			writer.WriteLine($"{indent}IsArray: {IsArray}");
			writer.WriteLine($"{indent}ElementType: {ElementType?.Type.FullName}");
			indent = Indent(--ind);
			writer.WriteLine(indent + $"}}");

			if (IsEnum)
			{
				writer.WriteLine(indent + $"Values {{");
				indent = Indent(++ind);
				// Values are listed by their int value, e.g. members with values 5 and 1 print 1
				// first.
				var vals = new List<int>();
				foreach (var val in Enum.GetValues(Type))
				{
					vals.Add(Convert.ToInt32(val));
				}
				vals.Sort();
				foreach (var val in vals)
				{
					writer.WriteLine($"{indent}{Enum.GetName(Type, val)}: {val}");
				}
				indent = Indent(--ind);
				writer.WriteLine(indent + $"}}");
			}
			else
			{
				if (SerializeTypeAttribute != null)
				{
					writer.WriteLine(indent + $"SerializationAttributes {{");
					indent = Indent(++ind);
					writer.WriteLine($"{indent}Version: {SerializeTypeAttribute.Version}");
					writer.WriteLine($"{indent}Embedded: {SerializeTypeAttribute.Embedded}");
					writer.WriteLine($"{indent}SerializeMembersByDefault: {SerializeTypeAttribute.SerializeMembersByDefault}");
					writer.WriteLine($"{indent}InheritCustomSerialization: {SerializeTypeAttribute.InheritCustomSerialization}");
					writer.WriteLine($"{indent}InheritCustomCreateFrom: {SerializeTypeAttribute.InheritCustomCreateFrom?.FullName}");
					var previousFullNames = String.Join(", ", SerializeTypeAttribute.PreviousFullNames ?? new string[0]);
					writer.WriteLine($"{indent}PreviousFullNames: {previousFullNames}");
					indent = Indent(--ind);
					writer.WriteLine($"{indent}}}");
				}
				
				writer.WriteLine(indent + $"Callbacks {{");
				indent = Indent(++ind);
				writer.WriteLine($"{indent}CustomCreate: {CustomCreateMethod?.Method.ToString()}");
				writer.WriteLine($"{indent}CustomCreateCanFail: {CreateCanFail}");
				writer.WriteLine($"{indent}PreWriteCallback: {PreWriteCallback?.Method.ToString()}");
				writer.WriteLine($"{indent}PostReadCallback: {PostReadCallback?.Method.ToString()}");
				writer.WriteLine($"{indent}ShouldSerializeMemberCallback: {ShouldSerializeMemberCallback?.Method.ToString()}");
				string baseTypes = String.Join(", ", _callbackTypes?.Select(tp=>tp.Type.FullName) ?? new String[0]);
				writer.WriteLine($"{indent}CallbackBaseTypes: {baseTypes}");
				indent = Indent(--ind);
				writer.WriteLine($"{indent}}}");
				
				if (_members.Count > 0)
				{
					writer.WriteLine($"{indent}Members {{");
					indent = Indent(++ind);
					// Members are sorted by OwnName so the dump does not depend on discovery
					// order.
					foreach (var serMember in _members.OrderBy(m=>m.OwnName))
					{
						writer.WriteLine($"{indent}{serMember.SerializationType.Type.FullName} {serMember.OwnName} {{");

						indent = Indent(++ind);
						var serializeMode = serMember.SerializeMemberAttribute?.SerializeMode ?? SerializeMode.ReadWrite;
						writer.WriteLine($"{indent}SerializeMode: {serializeMode}");
						var previousNames = String.Join(", ", serMember.SerializeMemberAttribute?.PreviousNames ?? new string[0]);
						writer.WriteLine($"{indent}PreviousNames: {previousNames}");
						writer.WriteLine($"{indent}HasDefaultValue: {serMember.HasDefaultValue}");
						writer.WriteLine($"{indent}DefaultValue: {serMember.DefaultValue ?? ""}");
						writer.WriteLine($"{indent}GetValueMethod: {serMember.GetValueMethod?.ToString()}");
						writer.WriteLine($"{indent}SetValueMethod: {serMember.SetValueMethod?.ToString()}");
						writer.WriteLine($"{indent}IsCreateParam: {serMember.IsCreateParam}");
					
						indent = Indent(--ind);
						writer.WriteLine($"{indent}}}");
					}
					indent = Indent(--ind);
					writer.WriteLine($"{indent}}}");
				}
			}
			indent = Indent(--ind);
			writer.WriteLine(indent + $"}}");
		}
		/// <summary>
		/// Pairs the read and write functions of one basic type in BasicTypeDelegates.
		/// </summary>
		public struct TypeDelegates
		{
			public WriteDelegate Write;
			public ReadDelegate  Read;
		}
		/// <summary>
		/// Shared signature of every per-kind writer; serType lets static writers reach the element
		/// type, the members and the callbacks.
		/// </summary>
		public delegate void WriteDelegate(SerializationType serType, object o, SerializationWriter writer, bool insideCreateParam);
		/// <summary>
		/// Readers return false when the stream did not hold the expected data; o carries both the
		/// incoming object and the result.
		/// </summary>
		public delegate bool ReadDelegate(SerializationType serType, ref object o, SerializationReader reader);
	}
}
