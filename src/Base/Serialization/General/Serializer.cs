/*
 * Acts as the central serialization registry and driver. It caches one SerializationType per Type
 * and keeps custom type data, with built-in entries for object, KeyValuePair<,>, Array, DateTime
 * and TimeSpan. From attributes and that custom data it decides which types and members are
 * serialized, finds custom create methods and callbacks, and chooses a binary or JSON stream,
 * optionally gzipped, from a format extension. Write and Read run as coroutines stepped through
 * Timing.Current.Call, passing results back through ByRef holders. Write emits named sections, and
 * Read exposes the object-typed keys of a stream as sections to a caller-supplied processor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Base.Core;
using Base.Serialization.Streams;
using Base.Utils;
using Newtonsoft.Json;
using Dbg = Base.Utils.Dbg;

namespace Base.Serialization.General
{
    public class Serializer
    {
        public delegate void ValidateSerializedObjectHandler(object obj, Type containingType, MemberInfo containingMember);

        /// <summary>
        /// Used as the default Version of every SerializeTypeAttribute.
        /// </summary>
        public const int Version = 1;
        TypeRenamer _typeRenamer;
        /// <summary>
        /// Includes non-public instance members, so private fields are candidates. Static members
        /// never are.
        /// </summary>
        public const BindingFlags MemberBindingFlags = BindingFlags.Instance | BindingFlags.Public | (BindingFlags.NonPublic);
        public object Context { get; }
        public ValidateSerializedObjectHandler ValidateSerializedObject;
        /// <summary>
        /// Contains only the types requested so far through GetSerializationType.
        /// </summary>
        public ICollection<SerializationType> SerializationTypes => _types.Values;

        public Serializer(object context)
        {
            Context = context;
            InitCustomTypes();
        }

        public T GetContext<T>() where T : class => Context as T;

        /// <summary>
        /// Cache filled by GetSerializationType.
        /// </summary>
        private readonly Dictionary<Type, SerializationType> _types = new Dictionary<Type, SerializationType>();
        /// <summary>
        /// Keyed by an exact type or by an open generic definition; GetCustomDataForType tries
        /// both. Adding the same type twice throws, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        private readonly Dictionary<Type, CustomSerializedTypeData> _customTypesData = new Dictionary<Type, CustomSerializedTypeData>();
        public void AddCustomTypeData(CustomSerializedTypeData customData) => _customTypesData.Add(customData.Type, customData);

        private void InitCustomTypes()
        {
            // Registering object with a default attribute makes
            // IsComplexTypeSerializeable(typeof(object)) true.
            var data = new CustomSerializedTypeData(typeof(object), new SerializeTypeAttribute());
            AddCustomTypeData(data);

            // Registered by its open generic definition, so every constructed KeyValuePair finds
            // it. The create method's parameter names after the first, Key and Value, become
            // serialized members through CustomCreateParameterNames.
            data = new CustomSerializedTypeData(typeof(KeyValuePair<,>), new SerializeTypeAttribute { Embedded = true })
            {
                CustomCreateMethod = new MethodDelegate(typeof(Serializer), nameof(CreateKeyValuePair))
            };
            AddCustomTypeData(data);

            data = new CustomSerializedTypeData(typeof(Array), new SerializeTypeAttribute())
            {
                CustomCreateMethod = new MethodDelegate(typeof(Serializer), nameof(CreateArray))
            };
            // ArrayDimensions is not a real member of Array: its value comes from the static
            // ArrayDimensions method when writing, and on reading the same name feeds
            // CreateArray's parameter.
            data.AddMemberData("ArrayDimensions", new SerializeMemberAttribute
            {
                SerializeMode = SerializeMode.WriteOnly,
                GetValueMethod = typeof(Serializer).GetMethod(nameof(ArrayDimensions), BindingFlags.Static | BindingFlags.NonPublic),
            });
            AddCustomTypeData(data);

            data = new CustomSerializedTypeData(typeof(DateTime), new SerializeTypeAttribute { Embedded = true })
            {
                CustomCreateMethod = new MethodDelegate(typeof(Serializer), nameof(CreateDateTime))
            };
            AddCustomTypeData(data);

            data = new CustomSerializedTypeData(typeof(TimeSpan), new SerializeTypeAttribute { Embedded = true })
            {
                CustomCreateMethod = new MethodDelegate(typeof(Serializer), nameof(CreateTimeSpan))
            };
            AddCustomTypeData(data);
        }

        static object CreateKeyValuePair(SerializedObjectData serObj, object Key, object Value) => Activator.CreateInstance(serObj.SerializationType.Type, Key, Value);
        /// <summary>
        /// Gives the length of each dimension. For int[2,3], Rank is 2 and the upper bounds are 1
        /// and 2, which gives [2,3].
        /// </summary>
        static List<int> ArrayDimensions(Array array) => Enumerable.Range(0, array.Rank).Select(d => array.GetUpperBound(d) + 1).ToList();
        /// <summary>
        /// Every lower bound is zero. For example, dimensions [2,3] give lower bounds [0,0] and an
        /// element-typed 2x3 array.
        /// </summary>
        static Array CreateArray(SerializedObjectData serObj, List<int> ArrayDimensions) => Array.CreateInstance(serObj.SerializationType.ElementType.Type, ArrayDimensions.ToArray(), ArrayDimensions.Select(d => 0).ToArray());
        /// <summary>
        /// Rebuilds the value from its Ticks and Kind members only.
        /// </summary>
        static DateTime CreateDateTime(SerializedObjectData serObj, long Ticks, DateTimeKind Kind) { var t = serObj.SerializationType; return new DateTime(Ticks, Kind); }
        static TimeSpan CreateTimeSpan(SerializedObjectData serObj, long Ticks) { var t = serObj.SerializationType; return new TimeSpan(Ticks); }
        /// <summary>
        /// Skips the first parameter, the SerializedObjectData. For CreateDateTime this yields
        /// "Ticks" and "Kind", the member names that are then serialized.
        /// </summary>
        public static IEnumerable<string> CustomCreateParameterNames(MethodInfo createMethod) => createMethod.GetParameters().Skip(1).Select(p => p.Name);

        /// <summary>
        /// A SerializeType attribute placed directly on the type, not inherited, wins over
        /// registered custom data. A null type gives null.
        /// </summary>
        public SerializeTypeAttribute GetTypeSerializeAttribute(Type type)
        {
            if (type == null) { return null; }
            var attr = Attribute.GetCustomAttribute(type, typeof(SerializeTypeAttribute), inherit: false) as SerializeTypeAttribute;
            if (attr != null) { return attr; }
            var customData = GetCustomDataForType(type);
            return customData?.TypeAttribute;
        }

        /// <summary>
        /// Walks a chain of types. At each type it looks for a static method marked
        /// SerializeCustomCreate, then the type's custom data, then moves to
        /// InheritCustomCreateFrom or, for array types, to Array. For example, string[] has none of
        /// its own and moves to Array, whose custom data supplies CreateArray. The loop ends with
        /// null when no further type is given.
        /// </summary>
        public MethodDelegate GetTypeCustomCreateMethod(Type type, out bool createCanFail)
        {
            CustomSerializedTypeData customData;
            for (; type != null;)
            {
                // search for a custom-create from the attribute of the method
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    var attr = Attribute.GetCustomAttribute(method, typeof(SerializeCustomCreateAttribute)) as SerializeCustomCreateAttribute;
                    if (attr != null)
                    {
                        createCanFail = attr.CanFail;
                        return new MethodDelegate(type, method.Name);
                    }
                }
                // search for a custom-create from the data defined in an enforced type data
                customData = GetCustomDataForType(type);
                if (customData?.CustomCreateMethod != null) { createCanFail = customData.CreateCanFail; return customData.CustomCreateMethod; }
                // try to get a custom-create method from an inherited type, example : object[] can inherit Array, and then obj[] can get Array valid CustomCreateMethod
                Type inherited = GetTypeSerializeAttribute(type)?.InheritCustomCreateFrom;
                if (inherited == null) { inherited = type.IsArray && type != typeof(Array) ? typeof(Array) : null; }
                // A type naming itself would make the loop spin forever, so it is rejected.
                if (type == inherited) { throw new InvalidOperationException($"Type {type} has an InheritCustomCreateFrom parameter in its SerializeType attribute that points to itself"); }
                type = inherited;
            }
            createCanFail = false;
            return null;
        }

        /// <summary>
        /// True when the type has a direct attribute or registered custom data, including
        /// generic-definition data.
        /// </summary>
        public bool IsComplexTypeSerializeable(Type type) => GetTypeSerializeAttribute(type) != null;

        /// <summary>
        /// Walks the base types because a base class's private members are not returned by GetField
        /// or GetProperty on a derived type. A field is preferred over a property of the same name.
        /// </summary>
        MemberInfo GetFieldOrPropertyInfo(Type type, string memberName)
        {
            while (type != null)
            {
                MemberInfo mi = type.GetField(memberName, MemberBindingFlags) ?? (MemberInfo)type.GetProperty(memberName, MemberBindingFlags);
                if (mi != null) { return mi; }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// The type's own members are listed before those of its bases, so when names clash the
        /// Distinct keeps the most derived one.
        /// </summary>
        IEnumerable<MemberInfo> GetAllMembers(Type type)
        {
            var infos = Global.Enumerate(type)
                .Concat(type.GetBaseTypes())
                .SelectMany(t => t.GetMembers(MemberBindingFlags))    // get all the fields and properties of this object
                .Where(mi => mi.MemberType == MemberTypes.Field || mi.MemberType == MemberTypes.Property)    // filter only the fields and properties
                .Distinct(MemberNameEqualityComparer.Default);        // avoid getting duplicated members if two types have members with the same name - keep the first one defined
            return infos;
        }

        /// <summary>
        /// The attribute may come from the member itself or from custom type data. An explicit
        /// DontSerialize counts as unmarked.
        /// </summary>
        bool IsMemberMarkedForSerialization(Type type, string memberName) { var m = GetMemberSerializeAttribute(type, memberName); return m != null && m.SerializeMode != SerializeMode.DontSerialize; }

        static bool CanReadAndWrite(MemberInfo mi)    // check if a field can be read and written - note: CanRead/CanWrite fail if a property is redefined in a child class and the base's accessor are set to private
        {
            if (mi is FieldInfo) { return true; }
            var prop = ((PropertyInfo)mi);
            if (prop.CanRead && prop.CanWrite) { return true; }
            return false;
        }

        /// <summary>
        /// Returns the first complex-serializable type yielded by GetInheritanceToBaseType between
        /// type and baseType, or null when there is none.
        /// </summary>
        Type GetParentSerializeableToBaseType(Type type, Type baseType) => Utils.ReflectionHelper.GetInheritanceToBaseType(type, baseType).FirstOrDefault(IsComplexTypeSerializeable);

        /// <summary>
        /// The rules are checked in order. Backing fields are always excluded. Marked members and
        /// create-method parameters are always included. SerializeAll adds every readable and
        /// writable member not set to DontSerialize. SerializeOwn applies that same rule only when
        /// no serializable type lies between type and the member's declaring type; otherwise it
        /// defers, recursively, to that type's own default. SerializeMarked adds nothing beyond the
        /// first checks.
        /// </summary>
        bool ShouldSerializeMember(Type type, SerializeMembersType serializeMembersByDefault, MemberInfo mi, HashSet<string> customCreateParameterNames)
        {
            if (IsPropertyBackingField(mi)) { return false; }
            if (IsMemberMarkedForSerialization(type, mi.Name)) { return true; }
            if (customCreateParameterNames?.Contains(mi.Name) == true) { return true; }
            if (serializeMembersByDefault == SerializeMembersType.SerializeAll && CanReadAndWrite(mi))
            {
                var memAttr = GetMemberSerializeAttribute(type, mi.Name);
                if (memAttr == null || memAttr.SerializeMode != SerializeMode.DontSerialize) { return true; }
            }
            if (serializeMembersByDefault == SerializeMembersType.SerializeOwn)
            {
                var serializeableToBaseType = GetParentSerializeableToBaseType(type, mi.DeclaringType);
                if (serializeableToBaseType == null)
                {
                    if (CanReadAndWrite(mi))
                    {
                        var attr = GetMemberSerializeAttribute(type, mi.Name);
                        if (attr == null || attr.SerializeMode != SerializeMode.DontSerialize) { return true; }
                    }
                }
                else
                {
                    var baseSerAttr = GetTypeSerializeAttribute(serializeableToBaseType);
                    // Uses the intermediate serializable type's default mode, so a base type's
                    // choice governs the members it inherits.
                    if (ShouldSerializeMember(serializeableToBaseType, baseSerAttr.SerializeMembersByDefault, mi, customCreateParameterNames))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public struct MemberWithAttribute { public MemberInfo MemberInfo; public SerializeMemberAttribute MemberAttr; }

        /// <summary>
        /// A type with no attribute and no custom data defaults to SerializeOwn. The result is
        /// lazy, and members whose own type is not serializable are skipped silently, even when
        /// marked.
        /// </summary>
        public IEnumerable<MemberWithAttribute> GetSerializedMembers(Type type)
        {
            var typeAttr = GetTypeSerializeAttribute(type);
            SerializeMembersType serializeMembersByDefault = typeAttr?.SerializeMembersByDefault ?? SerializeMembersType.SerializeOwn;
            var createMethod = GetTypeCustomCreateMethod(type, out bool createCanFail);
            HashSet<string> customCreateParameterNames = createMethod != null ? CustomCreateParameterNames(createMethod.Method).ToHashSet() : null;
            // The members that an unattributed collection class (List<T>, Dictionary<K,V>) declares
            // are its internals: its elements are written in their place. An indexer (an array's,
            // a vector's) is no member.
            var infos = GetAllMembers(type)
                .Where(mi => !IsSerializeableCollection(mi.DeclaringType) || IsComplexTypeSerializeable(mi.DeclaringType))
                .Where(mi => !(mi is PropertyInfo property && property.GetIndexParameters().Length > 0))
                .Where(mi => ShouldSerializeMember(type, serializeMembersByDefault, mi, customCreateParameterNames));

            foreach (var info in infos)
            {
                var memberType = (info as FieldInfo)?.FieldType ?? ((PropertyInfo)info).PropertyType;
                if (!IsSerializeableType(memberType)) { continue; }
                var attr = GetMemberSerializeAttribute(type, info.Name);
                if (attr == null)
                {
                    // Create-method parameters without an attribute get the same WriteOnly mode as
                    // Array's ArrayDimensions, whose value is handed to the create method.
                    if (customCreateParameterNames?.Contains(info.Name) == true) { attr = new SerializeMemberAttribute { SerializeMode = SerializeMode.WriteOnly }; }
                }
                yield return new MemberWithAttribute { MemberInfo = info, MemberAttr = attr };
            }
        }

        /// <summary>
        /// memberName must name a field or property of type or of one of its bases, because
        /// otherwise mi is null when passed to Attribute.GetCustomAttribute. If the member has no
        /// attribute, the custom data of the type and then its bases is searched, and the first
        /// match wins.
        /// </summary>
        public SerializeMemberAttribute GetMemberSerializeAttribute(Type type, string memberName)
        {
            SerializeMemberAttribute attr;
            var mi = GetFieldOrPropertyInfo(type, memberName);
            attr = Attribute.GetCustomAttribute(mi, typeof(SerializeMemberAttribute)) as SerializeMemberAttribute;
            if (attr != null) { return attr; }
            // check for member data defined in types
            foreach (var customData in GetAllCustomTypeData(type))
            {
                if (customData == null) { continue; }
                attr = customData.GetMemberAttribute(memberName);
                if (attr != null) { return attr; }
            }
            return null;
        }

        /// <summary>
        /// Auto-property backing fields are private and named like "&lt;Name&gt;k__BackingField".
        /// </summary>
        static bool IsPropertyBackingField(MemberInfo mi)       // used to filter all the private fields of a class that begin with <
        {
            var fi = mi as FieldInfo;
            if (fi == null) { return false; }
            if (!fi.IsPrivate) { return false; }
            if (fi.Name[0] != '<') { return false; }
            return true;
        }

        /// <summary>
        /// Collects function properties from the custom data of the type and its inherited types.
        /// The name-based Distinct keeps the first found, so the type's own entry wins.
        /// </summary>
        public IEnumerable<SerializeMemberAttribute> GetFunctionProperties(Type type) => GetAllCustomTypeData(type).SelectMany(customData => customData.GetFunctionProperties()).Distinct(MemberAttributeNameComparer.Instance);

        /// <summary>
        /// PreWrite and PostRead callbacks are set only while still null, so the first match or a
        /// value passed in is kept. A ShouldSerializeMember callback is overwritten by each match,
        /// so the last one found wins. Custom data fills only the slots that are still null.
        /// </summary>
        public void GetTypeCallbacks(Type type, ref MethodDelegate preWriteCallback, ref MethodDelegate postReadCallback, ref MethodDelegate shouldSerializeMemberCallback)
        {
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            {
                var attr = Attribute.GetCustomAttribute(method, typeof(SerializeCallbackAttribute)) as SerializeCallbackAttribute;
                if (attr == null) { continue; }
                if (GetParentSerializeableToBaseType(type, method.DeclaringType) != null) { continue; }  // need to check that the type with the function to call is not an inherited non-serializeable class, in which case we won't be able to call this function
                if (attr.Kind == SerializationCallback.PreWrite && preWriteCallback == null) { preWriteCallback = new MethodDelegate(null, method); continue; }
                if (attr.Kind == SerializationCallback.PostRead && postReadCallback == null) { postReadCallback = new MethodDelegate(null, method); continue; }
                if (attr.Kind == SerializationCallback.ShouldSerializeMember) { shouldSerializeMemberCallback = new MethodDelegate(null, method); continue; }
            }
            // find callbacks in the custom types data
            var customData = GetCustomDataForType(type);
            if (customData != null)
            {
                preWriteCallback = preWriteCallback ?? customData.PreWriteCallback;
                postReadCallback = postReadCallback ?? customData.PostReadCallback;
                shouldSerializeMemberCallback = shouldSerializeMemberCallback ?? customData.ShouldSerializeMemberCallback;
            }
        }

        // get custom data for a type, including for generic types
        private CustomSerializedTypeData GetCustomDataForType(Type type)
        {
            // An exact match is tried first, then the generic definition. For example,
            // KeyValuePair<string,int> falls back to KeyValuePair<,>.
            if (_customTypesData.TryGetValue(type, out CustomSerializedTypeData retData)) { return retData; }
            if (type.IsConstructedGenericType)
            {
                var genericType = type.GetGenericTypeDefinition();
                if (_customTypesData.TryGetValue(genericType, out retData)) { return retData; }
            }
            return null;
        }

        /// <summary>
        /// Distinct removes data reached more than once, for example through both a base class and
        /// an interface.
        /// </summary>
        IEnumerable<CustomSerializedTypeData> GetAllCustomTypeData(Type type) => GetAllCustomTypeDataImpl(type).Distinct();

        /// <summary>
        /// The type's own data comes first, then that of each immediate base type, recursively. A
        /// type without an attribute inherits; InheritCustomSerialization = false stops the
        /// recursion at this type.
        /// </summary>
        IEnumerable<CustomSerializedTypeData> GetAllCustomTypeDataImpl(Type type)  // also gets data from inherited types
        {
            var typeAttr = GetTypeSerializeAttribute(type);
            bool inheritFromBase = typeAttr?.InheritCustomSerialization ?? true;
            var typeCustomData = GetCustomDataForType(type);
            var enumerable = typeCustomData != null ? typeCustomData.AsEnumerable() : Global.Enumerate<CustomSerializedTypeData>();
            if (!inheritFromBase) { return enumerable; }
            var inheritedEnumerable = Utils.ReflectionHelper.GetImmediateBaseTypes(type).SelectMany(GetAllCustomTypeDataImpl);
            enumerable = enumerable.Concat(inheritedEnumerable);
            return enumerable.Where(c => c != null);
        }

        /// <summary>
        /// Basic types are exactly the keys of SerializationType.BasicTypeDelegates.
        /// </summary>
        public static bool IsBasicType(Type type) => SerializationType.BasicTypeDelegates.ContainsKey(type);

        public bool IsSerializeableArray(Type type)
        {
            if (!type.IsArray) { return false; }
            var retArrayType = type.GetElementType();
            return IsSerializeableType(retArrayType);
        }

        /// <summary>
        /// Returns the first implemented ICollection&lt;T&gt;. For example, List&lt;int&gt; gives
        /// ICollection&lt;int&gt;, and Dictionary&lt;K,V&gt; gives
        /// ICollection&lt;KeyValuePair&lt;K,V&gt;&gt;.
        /// </summary>
        public static Type GetCollectionInterfaceType(Type type)
        {
            Func<Type, bool> IsGenericICollection = (i) => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>);
            return type.GetInterfaces().FirstOrDefault(IsGenericICollection);
        }

        public bool IsSerializeableCollection(Type type)
        {
            var iCollType = GetCollectionInterfaceType(type);
            if (iCollType == null) { return false; }
            var retArrayType = iCollType.GetGenericArguments()[0];
            return IsSerializeableType(retArrayType);
        }

        /// <summary>
        /// The check recurses through element types. For example, List&lt;int[]&gt; is serializable
        /// because int[] is, and int[] is because int is a basic type.
        /// </summary>
        public bool IsSerializeableType(Type type)
        {
            if (IsBasicType(type)) { return true; }
            if (type.IsEnum) { return true; }
            if (IsSerializeableArray(type)) { return true; }
            if (IsSerializeableCollection(type)) { return true; }
            if (IsComplexTypeSerializeable(type)) { return true; }
            return false;
        }

        /// <summary>
        /// The new entry is cached before Init, so a type that refers back to itself while
        /// initializing gets this same instance instead of recursing without end.
        /// </summary>
        public SerializationType GetSerializationType(Type type)
        {
            if (!_types.TryGetValue(type, out var serType))
            {
                serType = new SerializationType(type);
                _types.Add(type, serType);
                serType.Init(this);
            }
            return serType;
        }

        /// <summary>
        /// With a "z" extension, the caller's stream is wrapped in a GZipStream, decompressing for
        /// reads and compressing optimally for writes, and then in a MemoryBufferStream. leaveOpen
        /// follows the caller's disposeStream, and the wrapper itself is always disposed. If Open
        /// fails, the stream is disposed and null is returned.
        /// </summary>
        public T OpenStreamForExtension<T>(string ext, Stream stream, bool disposeStream)
            where T : BaseStream
        {
            bool zipped;
            var retStream = GetStreamForExtension<T>(ext, out zipped);
            if (zipped)
            {
                var isReadStream = (typeof(ReadStream).IsAssignableFrom(typeof(T)));
                var gzStream = isReadStream ?
                    new GZipStream(stream, CompressionMode.Decompress, leaveOpen: !disposeStream) :
                    new GZipStream(stream, CompressionLevel.Optimal, leaveOpen: !disposeStream);
                stream = new MemoryBufferStream(gzStream, isReadStream, true);
                // note - when using gzip with MemoryStream, it seems this has to be true so the gzip stream gets closed and flushed ( otherwise read is hanging on Read )
                disposeStream = true;
            }
            if (!retStream.Open(stream, disposeStream))
            {
                retStream.Dispose();
                retStream = default(T);
            }
            return retStream;
        }

        public T GetStreamForExtension<T>(string ext, out bool zipped)
            where T : BaseStream => (T)Activator.CreateInstance(GetStreamTypeForExtension(ext, typeof(ReadStream).IsAssignableFrom(typeof(T)), out zipped));

        /// <summary>
        /// The character at index 0 is skipped. A following 'z' means gzip, and a 'j' right after
        /// it means JSON. For example, ".zj" gives gzipped JSON, ".j" gives JSON, ".zb" gives
        /// gzipped binary, and ".bin" or null gives plain binary. 'z' must come before 'j' to be
        /// seen.
        /// </summary>
        private Type GetStreamTypeForExtension(string fileExt, bool readStream, out bool zipped)
        {
            zipped = false;
            Type retType = null;
            if (fileExt != null)
            {
                int start = 1;
                if (fileExt.Length > start && char.ToLower(fileExt[start]) == 'z') { zipped = true; ++start; }
                if (fileExt.Length > start && char.ToLower(fileExt[start]) == 'j') { retType = (readStream ? typeof(JsonReadStream) : typeof(JsonWriteStream)); ++start; }
            }
            if (retType == null) { retType = readStream ? typeof(BinReadStream) : typeof(BinWriteStream); }
            return retType;
        }

        /// <summary>
        /// destData stays null unless the inner write reports success. disposeStream is false so
        /// that memStream can still be read by ToArray.
        /// </summary>
        public IEnumerator<NextUpdate> Write(IEnumerable<object> objects, string formatExtension, ByRef<byte[]> destData, TimeSlice slice)
        {
            using (var memStream = new MemoryStream())
            {
                destData.Value = null;
                var success = new ByRef<bool>(false);
                yield return Timing.Current.Call(Write(objects, formatExtension, memStream, false, success, slice));
                if (success.Value)
                {
                    destData.Value = memStream.ToArray();
                }
            }
        }

        WriteStream GetWriteStream(string formatExtension, Stream stream, bool disposeStream) => OpenStreamForExtension<WriteStream>(formatExtension, stream, disposeStream);
        public IEnumerator<NextUpdate> Write(IEnumerable<object> objects, string formatExtension, Stream stream, bool disposeStream, ByRef<bool> success, TimeSlice slice) => Write(objects, GetWriteStream(formatExtension, stream, disposeStream), success, slice);
        public IEnumerator<NextUpdate> Write(IList<IWriteSection> sections, string formatExtension, Stream stream, bool disposeStream, ByRef<bool> success, TimeSlice slice) => Write(sections, GetWriteStream(formatExtension, stream, disposeStream), success, slice);
        /// <summary>
        /// Wraps the objects as one section named ContentsKey, the same name Read uses when no
        /// section is given.
        /// </summary>
        public IEnumerator<NextUpdate> Write(IEnumerable<object> objects, WriteStream stream, ByRef<bool> success, TimeSlice slice) => Write(new List<IWriteSection> { new FunctorWriteSection(() => SerializationID.ContentsKey.Name, () => objects) }, stream, success, slice);

        /// <summary>
        /// Each section is told ContentsWritten once its contents are written. success becomes true
        /// only after every section completes, so an exception thrown partway through leaves it
        /// false.
        /// </summary>
        IEnumerator<NextUpdate> WriteSections(IList<IWriteSection> sections, SerializationWriter serWriter, ByRef<bool> success, TimeSlice slice)
        {
            foreach (var section in sections)
            {
                yield return Timing.Current.Call(serWriter.Write(section.GetName(), section.GetContentsToWrite(), slice));
                section.ContentsWritten();
            }
            success.Value = true;
        }

        /// <summary>
        /// A null stream, as returned when opening failed, ends with success false. Exceptions from
        /// the sections are logged and caught, so the coroutine finishes normally and the writer is
        /// still disposed.
        /// </summary>
        public IEnumerator<NextUpdate> Write(IList<IWriteSection> sections, WriteStream stream, ByRef<bool> success, TimeSlice slice)
        {
            success.Value = false;
            if (stream == null) { yield break; }
            using (var serWriter = new SerializationWriter(this))
            {
                serWriter.Init(stream);
                yield return Timing.Current.Call(WriteSections(sections, serWriter, success, slice), (IUpdateable updateable, Exception exception) =>
                {
                    Dbg.Diag.LogException(exception, "Exception caught while writing serializer sections");
                    return UpdateableExceptionAction.CatchException;
                });
            }
        }


        public delegate IEnumerator<NextUpdate> ProcessSectionsDelegate(IEnumerable<IReadSection> sections, ByRef<bool> success);

        /// <summary>
        /// Reads through the shared reader, which is disposed when Read finishes, so a section is
        /// usable only while processSections runs.
        /// </summary>
        class SectionToRead : IReadSection
        {
            public SerializationReader Reader;
            public SerializationID Key;
            public string GetName() => Key.Name;
            public IEnumerator<NextUpdate> ReadObjects(ByRef<IEnumerable<object>> objects, TimeSlice slice) => Reader.Read(objects, Key, slice);
        }

        /// <summary>
        /// Only keys whose value type peeks as object count as sections. The Where is lazy, so each
        /// enumeration repositions the stream with ReadKey and peeks again.
        /// </summary>
        public IEnumerator<NextUpdate> Read(ReadStream stream, ProcessSectionsDelegate processSections, ByRef<bool> success)
        {
            success.Value = false;

            if (stream == null) { yield break; }

            using (var reader = new SerializationReader(this))
            {
                if (!reader.Init(stream)) { yield break; }
                // the sections are the keys that hold an object
                var sectionKeys = reader.ReadStream.PeekSectionKeys().Where(key =>
                {
                    reader.ReadStream.ReadKey(key);
                    return reader.ReadStream.PeekType() == typeof(object);
                });
                var sectionsToRead = sectionKeys.Select(key => new SectionToRead { Reader = reader, Key = key });
                yield return Timing.Current.Call(processSections(sectionsToRead, success));
            }
        }

        public IEnumerator<NextUpdate> Read(string formatExtension, Stream stream, bool disposeStream, ProcessSectionsDelegate processSections, ByRef<bool> success)
        {
            var readStream = OpenStreamForExtension<ReadStream>(formatExtension, stream, disposeStream);
            return Read(readStream, processSections, success);
        }

        /// <summary>
        /// The first section with a matching name is used. A missing section gives false, and a
        /// read that leaves content null also counts as a failure.
        /// </summary>
        static IEnumerator<NextUpdate> ReadSectionCrt(IEnumerable<IReadSection> sections, ByRef<bool> success, string section, ByRef<IEnumerable<object>> content, TimeSlice slice)
        {
            var sectionToRead = sections.FirstOrDefault(s => s.GetName().Equals(section));
            if (sectionToRead == null) { success.Value = false; yield break; }
            yield return Timing.Current.Call(sectionToRead.ReadObjects(content, slice));
            success.Value = (content.Value != null);
        }

        /// <summary>
        /// The local success flag is not returned, so callers learn the outcome only from
        /// objects.Value.
        /// </summary>
        public IEnumerator<NextUpdate> Read(ByRef<IEnumerable<object>> objects, TimeSlice slice, string formatExtension, Stream stream, bool disposeStream, string section = null)
        {
            section = section ?? SerializationID.ContentsKey.Name;
            ProcessSectionsDelegate crt = (sections, success) => ReadSectionCrt(sections, success, section, objects, slice);
            var success = new ByRef<bool>(false);
            yield return Timing.Current.Call(Read(formatExtension, stream, disposeStream, crt, success));
        }

        public IEnumerator<NextUpdate> Read(ByRef<IEnumerable<object>> objects, TimeSlice slice, string formatExtension, byte[] srcData, string section = null)
        {
            // Passes disposeStream true, so the MemoryStream over srcData is disposed together
            // with the reader stream.
            return Read(objects, slice, formatExtension, new MemoryStream(srcData), true, section);
        }

        public string GetRenamedTypeQualifiedName(string assemblyQualifiedName)
        {
            // The TypeRenamer is created on the first lookup and then reused.
            if (_typeRenamer == null)
                _typeRenamer = new TypeRenamer(this);
            return _typeRenamer.GetRenamedTypeName(assemblyQualifiedName);
        }
    }
}
