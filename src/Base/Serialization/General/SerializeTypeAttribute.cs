/*
 * Marks which classes, structs and interfaces take part in serialization, with their versioning
 * and member-selection options. TypeData stores a type's assembly-qualified name and version so
 * the type can be recorded. When reading, ResolveSerializationType turns the stored name back into
 * the Serializer's cached SerializationType, and falls back to the serializer's renamed-type
 * lookup when the stored name no longer resolves.
 */
using System;

namespace Base.Serialization.General
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class SerializeTypeAttribute : Attribute
    {
        public int Version = Serializer.Version;
        public bool Embedded;
        public SerializeMembersType SerializeMembersByDefault = SerializeMembersType.SerializeMarked;
        public bool InheritCustomSerialization = true;
        public Type InheritCustomCreateFrom;
        public string[] PreviousFullNames;
    }

    [SerializeType]
    public sealed class TypeData
    {
        [SerializeMember] public int Id = -1;
        [SerializeMember] public string TypeName;
        [SerializeMember] public int Version;
        /// <summary>
        /// Not marked for serialization: it is set only by the constructor or by
        /// ResolveSerializationType.
        /// </summary>
        public SerializationType SerializationType;

        private TypeData() { }

        public TypeData(SerializationType serType)
        {
            TypeName = serType.Type.AssemblyQualifiedName;
            SerializationType = serType;
            Version = serType.Version;
        }

        public bool ResolveSerializationType(Serializer serializer)
        {
            Type dataType = Type.GetType(TypeName);
            // A name that no longer loads, for example after a type was moved or renamed, is
            // retried through the serializer's TypeRenamer.
            if (dataType == null) { dataType = Type.GetType(serializer.GetRenamedTypeQualifiedName(TypeName)); }
            if (dataType != null && IsSerializedType(serializer, dataType))
            {
                SerializationType = serializer.GetSerializationType(dataType);
            }
            // This can also return true when the type did not resolve now but SerializationType
            // was already set earlier.
            return SerializationType != null;
        }

        /// <summary>
        /// Accepts a type that is serializable itself, or one that has any base class (stopping
        /// before object) or any interface with a SerializeType attribute or registered custom
        /// data.
        /// </summary>
        private static bool IsSerializedType(Serializer serializer, Type type)
        {
            if (serializer.IsSerializeableType(type)) { return true; }
            for (var t = type.BaseType; t != null && t != typeof(object); t = t.BaseType)
            {
                if (serializer.IsComplexTypeSerializeable(t)) { return true; }
            }
            foreach (var i in type.GetInterfaces())
            {
                if (serializer.IsComplexTypeSerializeable(i)) { return true; }
            }
            return false;
        }
    }
}
