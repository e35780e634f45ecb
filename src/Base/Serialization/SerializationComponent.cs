/*
 * Writes, lists, reads, migrates and deletes savegames stored as platform data records, with each
 * step a coroutine driven by Timing and bounded by a TimeSlice. A record holds three named
 * sections: metadata, contents, and the runtime defs the contents reference. WriteSavegame
 * collects those defs while contents are written by listening to BaseDef.OnGuidSerialized, and
 * reading loads the defs before the contents. Listing reads only the metadata section of each
 * record with a known extension and keeps saves whose version matches. Initialize must run before
 * any of this, because it creates the Serializer and registers its custom types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Platforms;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.Maths;
using UnityEngine;
using UnityEngine.Rendering;
using PhoenixPoint.Common.Core;

namespace Base.Serialization
{
    /// <summary>
    /// Runs Unity callbacks before default-order scripts, so the Serializer exists before they try
    /// to save or load.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class SerializationComponent : DefineableBehavior
    {
        /// <summary>
        /// Source of the savegame version and time-slice budget used below.
        /// </summary>
        public SerializationComponentDef SerializationComponentDef => this.Def<SerializationComponentDef>();
        public int SavegameVersion => SerializationComponentDef.SavegameVersion;
        public float SerializeTimeSlice => SerializationComponentDef.SerializeTimeSlice;

        private DefRepository _repo = null;
        /// <summary>
        /// Lazily cached; Unity's bool conversion also treats a destroyed repository as missing, so
        /// it is looked up again.
        /// </summary>
        public DefRepository Repo => _repo ? _repo : (_repo = GameUtl.GameComponent<DefRepository>());

        public Serializer Serializer { get; protected set; }
        
        /// <summary>
        /// Coroutine given one outdated or newer save plus its version and the current
        /// SavegameVersion.
        /// </summary>
        public delegate IEnumerator<NextUpdate> MigrateSavegameHandler(SerializationComponent serializer, SavegameMetaData savegame, int fromVersion, int toVersion);
     
        /// <summary>
        /// Section names must match between WriteSavegame and the read paths, which look sections
        /// up by these names.
        /// </summary>
        private const string MetadataSection = "Metadata";
        private const string DefsSection = "RuntimeDefs";
        private const string ContentsSection = "Contents";

        /// <summary>
        /// Only records ending in one of these, compared case-insensitively, are listed as
        /// savegames. The extension is passed to the Serializer on write, and is taken from the
        /// record path on read.
        /// </summary>
        private static readonly string[] FileExtensions = new[] { ".zsav", ".zjsav", ".sav", ".jsav"};
 
        public const string IronmanName = "ironman_save_";
        public const string QuicksaveName = "quicksave";
        public const string AutosaveName = "autosave";

        private Platform _platform;
        /// <summary>
        /// Platform is cached, but PlatformData calls GetPlatformData on every access.
        /// </summary>
        public Platform Platform => _platform ?? (_platform = GameUtl.GameComponent<PlatformComponent>().Platform);
        public PlatformData PlatformData => Platform.GetPlatformData();

        /// <summary>
        /// Used by WriteSavegame when no extension is given.
        /// </summary>
        public static string DefaultExtension => FileExtensions.First();
        public override void Initialize()
        {
            base.Initialize();

            // Order matters: the validation hook and the custom type data are attached to this new
            // instance, so reads and writes made before Initialize have no Serializer.
            Serializer = new Serializer(this);

            Serializer.ValidateSerializedObject += OnValidateSerializedObject;

            InitCustomTypes(Serializer);
        }

        /// <summary>
        /// Only logs; serialization goes on, so a destroyed object is written and an error is
        /// recorded with its location.
        /// </summary>
        private void OnValidateSerializedObject(object obj, Type containingType, MemberInfo containingMember)
        {
            // Don't try to serialize null child objects
            if (obj == null) { return; }

            Type objType = obj.GetType();
            
            // Only Unity objects can be destroyed while the C# reference stays non-null, so all
            // other types pass.
            if (!typeof(UnityEngine.Object).IsAssignableFrom(objType)) { return; }

            // The cast makes == use Unity's overloaded equality, which is true for a destroyed
            // object even though obj is not null.
            if (obj as UnityEngine.Object == null)
            {
                UnityEngine.Debug.LogError(
                    $"Serializing destroyed unity object at: {containingType.Name}.{containingMember?.Name}.");
            }
        }

        public IEnumerator<NextUpdate> GetSerializationRecords(Utils.ByRef<List<PlatformData.RecordInfo>> result)
        {
            return PlatformData.GetRecords(result);
        }

        /// <summary>
        /// Example: with SavegameVersion 5, saves at version 3 and 6 both get the handler, as (3,
        /// 5) and (6, 5). Handlers run one after another, each awaited.
        /// </summary>
        public IEnumerator<NextUpdate> MigrateSavegames(MigrateSavegameHandler handler)
        {           
            Utils.ByRef<List<SavegameMetaData>> allSaves = new Utils.ByRef<List<SavegameMetaData>>();
            // Passing true matters, or GetSavegames would drop exactly the saves to migrate.
            yield return Timing.Current.Call(GetSavegames(allSaves, true));

            // Find incompatible savegames
            List<SavegameMetaData> incompatibleSaves =
                allSaves.Value.Where(md => !(IsCompatible(md))).ToList();

            // Let the handler migrate each incompatible savegame
            foreach (SavegameMetaData savegame in incompatibleSaves)
            {
                yield return Timing.Current.Call(
                    handler(this, savegame, savegame.Version, SavegameVersion));
            }
        }

        /// <summary>
        /// Exact match, so newer saves count as incompatible as well as older ones.
        /// </summary>
        public bool IsCompatible(SavegameMetaData metaData)
        {
            return metaData.Version == SavegameVersion;
        }

        /// <summary>
        /// Finds all savegames in the platform records.
        /// </summary>
        public IEnumerator<NextUpdate> GetSavegames(Utils.ByRef<List<SavegameMetaData>> result,
            bool includeIncompatible = false)
        {
            // Reset first, so callers get an empty list rather than null or old data when the
            // platform returns no records.
            result.Value = new List<SavegameMetaData>();
            var records = new Utils.ByRef<List<PlatformData.RecordInfo>>();
            yield return Timing.Current.Call(PlatformData.GetRecords(records));
            if (records.Value == null)
            {
                yield break;
            }
            
            // Remove all records that don't have savegame extensions.
            records.Value.RemoveWhere(r => !FileExtensions.Contains(Path.GetExtension(r.Name), StringComparer.OrdinalIgnoreCase));
            // Reused for every record; ReadMetaData resets it to null, so a failed read never
            // keeps the previous record's metadata.
            var metaData = new Utils.ByRef<SavegameMetaData>();
            // One slice is shared by every metadata read in the loop.
            TimeSlice slice = new TimeSlice(SerializeTimeSlice);
            foreach (PlatformData.RecordInfo record in records.Value)
            {
                yield return Timing.Current.Call(ReadMetaData(record.Name, metaData, slice));
                // Records that fail to open or parse, or whose first metadata object is not
                // SavegameMetaData, are skipped silently.
                if (metaData.Value == null) { continue; }

                if (includeIncompatible || IsCompatible(metaData.Value))
                {
                    result.Value.Add(metaData.Value);
                }
            }
        }
        /// <summary>
        /// Writes the metadata, the given objects and the runtime defs they reference to a platform record.
        /// </summary>
        public IEnumerator<NextUpdate> WriteSavegame(SavegameMetaData metaData,
            IEnumerable<object> objects, string fileExtension, Utils.ByRef<bool> success)
        {
            if (fileExtension == null)
            {
                // Example: Name "quicksave" with no extension gives the path "quicksave" plus the
                // first entry of FileExtensions.
                fileExtension = DefaultExtension;
            }

            // Overwrites Path on the caller's metadata; later reads and DeleteSavegame use it.
            metaData.Path = metaData.Name + fileExtension;
            HashSet<BaseDef> runtimeDefs = new HashSet<BaseDef>();
            // Collects only defs the repository reports as runtime defs; the set check skips
            // IsRuntimeDef for a def that is already collected.
            BaseDef.GuidSerializedDelegate onDefWritten = (def) =>
            {
                if (!runtimeDefs.Contains(def))
                {
                    // Get all runtime defs.
                    if (Repo.IsRuntimeDef(def))
                    {
                        runtimeDefs.Add(def);
                    }
                }
            };

            // Subscribes only when the contents section asks for its objects and unsubscribes once
            // it is written, so defs referenced from metadata or the defs section itself are not
            // collected.
            FunctorWriteSection.ContentsToWriteDelegate contentsToWriteDelegate =
                () =>
                {
                    BaseDef.OnGuidSerialized += onDefWritten;
                    return objects;
                };

            FunctorWriteSection.ContentsWrittenDelegate contentsWrittenDelegate =
                () => { BaseDef.OnGuidSerialized -= onDefWritten; };

            // Order matters: the defs section comes last because runtimeDefs is filled while
            // contents are written, and its lambda reads the set only then. Metadata and defs are
            // written with SerializeDefContents on; contents are written with it off.
            var sections = new List<IWriteSection>()
            {
                new FunctorWriteSection(() => MetadataSection,
                    () => ObjectsWithDefsToWrite(metaData.AsEnumerable()),
                    ObjectsAndDefsWritten),
                new FunctorWriteSection(() => ContentsSection,
                    contentsToWriteDelegate,
                    contentsWrittenDelegate),
                new FunctorWriteSection(() => DefsSection,
                    () => ObjectsWithDefsToWrite(runtimeDefs),
                    ObjectsAndDefsWritten)
            };

            Utils.TimeSlice slice = new Utils.TimeSlice(SerializeTimeSlice);
            var writeRes = new Utils.ByRef<bool>(false);
            // WithRecord opens the record for writing and runs SerializerWrite on its stream;
            // success reports the record step, writeRes the serializer.
            yield return Timing.Current.Call(PlatformData.WithRecord(metaData.Path, PlatformData.OpenMode.Write,
                    stream => SerializerWrite(sections, fileExtension, stream, writeRes, slice),
                    success,
                    true));
            // Both must hold: an opened record with a failed serialize leaves success false.
            success.Value &= writeRes.Value;
        }

        /// <summary>
        /// Reads the savegame's runtime defs and contents from its platform record.
        /// </summary>
        public IEnumerator<NextUpdate> ReadSavegame(SavegameMetaData metaData, Utils.ByRef<IEnumerable<object>> result)
        {
            // Stays null when a section is missing or a read fails, which is how callers see
            // failure.
            result.Value = null;

            TimeSlice slice = new TimeSlice(SerializeTimeSlice);

            // Serializer.Read calls this with the record's sections; ReadSavegameSectionsCrt fills
            // result.
            Serializer.ProcessSectionsDelegate processSections = (sections, success) =>
                ReadSavegameSectionsCrt(sections, success, result, slice);

            var readRes = new Utils.ByRef<bool>();
            yield return Timing.Current.Call(PlatformData.WithRecord(metaData.Path, PlatformData.OpenMode.Read,
                stream => SerializerRead(Path.GetExtension(metaData.Path), stream, processSections),
                readRes,
                true));
        }

        /// <summary>
        /// Uses metaData.Path, so the metadata must come from ReadMetaData or WriteSavegame, which
        /// both set it.
        /// </summary>
        public IEnumerator<NextUpdate> DeleteSavegame(SavegameMetaData metaData, Utils.ByRef<bool> result)
        {
            Debug.Log($"SAVE OPERATION:DeleteSavegame called for {metaData.Name}");
            return PlatformData.DeleteRecord(metaData.Path, result);
        }

        private IEnumerator<NextUpdate> SerializerWrite(List<IWriteSection> sections, string fileExtension, Stream stream, Utils.ByRef<bool> success, Utils.TimeSlice slice)
        {
            // Marks the platform as in a critical operation for the length of the write.
            Platform.CriticalOperation(true);
            yield return Timing.Current.Call(Serializer.Write(sections, fileExtension, stream, false, success, slice));
            Platform.CriticalOperation(false);
        }

        private static IEnumerator<NextUpdate> ReadSavegameSectionsCrt(IEnumerable<IReadSection> sections, Utils.ByRef<bool> success, Utils.ByRef<IEnumerable<object>> objects, Utils.TimeSlice slice)
        {
            // False unless both sections exist, the defs read is non-null and the contents read is
            // non-null.
            success.Value = false;

            // We need defs before we process any objects.
            var sectionList = sections.ToList();
            // Looked up by name, not position, so defs stored after contents are still read first.
            var defSection = sectionList.FirstOrDefault(s => s.GetName() == DefsSection);
            if (defSection == null) { yield break; }
            var contentsSection = sectionList.FirstOrDefault(s => s.GetName() == ContentsSection);
            if (contentsSection == null) { yield break; }

            var defs = new Utils.ByRef<IEnumerable<object>>();
            // We read def contents directly - defs guids are autmatically resolved during their read.
            yield return Timing.Current.Call(defSection.ReadObjects(defs, slice));
            // Contents are not read when the defs read returned null.
            if (defs.Value == null) { yield break; }

            yield return Timing.Current.Call(contentsSection.ReadObjects(objects, slice));

            success.Value = objects.Value != null;
        }

        /// <summary>
        /// Full-savegame read; the section delegate does the work, and a new success holder is
        /// passed in.
        /// </summary>
        private IEnumerator<NextUpdate> SerializerRead(string fileExtension, Stream stream, Serializer.ProcessSectionsDelegate processSections)
        {
            return Serializer.Read(fileExtension, stream, false,
                                   processSections, new Utils.ByRef<bool>());
        }

        /// <summary>
        /// Reads one named section only, as ReadMetaData does for the metadata section.
        /// </summary>
        private IEnumerator<NextUpdate> SerializerRead(string fileExtension, Stream stream, string section, Utils.ByRef<IEnumerable<object>> objects, Utils.TimeSlice slice)
        {
            return Serializer.Read(objects, slice, fileExtension, stream, false, section);
        }

        /// <summary>
        /// Sets Path on success, because the metadata object read from disk does not carry the
        /// record path.
        /// </summary>
        public IEnumerator<NextUpdate> ReadMetaData(string filePath, Utils.ByRef<SavegameMetaData> metaData, Utils.TimeSlice slice)
        {
            metaData.Value = null;

            Utils.ByRef<bool> readRes = new Utils.ByRef<bool>(false);
            Utils.ByRef<IEnumerable<object>> objects =
                new Utils.ByRef<IEnumerable<object>>(null);
            yield return Timing.Current.Call(PlatformData.WithRecord(filePath, PlatformData.OpenMode.Read,
                stream => SerializerRead(Path.GetExtension(filePath), stream, MetadataSection, objects, slice),
                readRes,
                true));

            // Only the first object of the section counts; anything other than SavegameMetaData
            // yields null.
            metaData.Value = objects.Value?.FirstOrDefault() as SavegameMetaData;

            // We need to store the path that was used to load this metadata for its lifespan.
            if (metaData.Value != null)
            {
                metaData.Value.Path = filePath;
            }
        }


        /// <summary>
        /// Init the serializer's custom types: types that should be embedded or have their own creation method.
        /// </summary>
        /// <param name="serializer"></param>
        public static void InitCustomTypes(Serializer serializer)
        {
            // Unity value types get embedded type data with their component fields listed by name,
            // so x, y, z (and w for Quaternion) are written.
            CustomSerializedTypeData vector3Data = new CustomSerializedTypeData(typeof(Vector3),
                     new SerializeTypeAttribute()
                     {
                         Embedded = true
                     });
            vector3Data.AddMemberData("x", new SerializeMemberAttribute());
            vector3Data.AddMemberData("y", new SerializeMemberAttribute());
            vector3Data.AddMemberData("z", new SerializeMemberAttribute());
            serializer.AddCustomTypeData(vector3Data);

            CustomSerializedTypeData vector3IntData = new CustomSerializedTypeData(typeof(Vector3Int),
                     new SerializeTypeAttribute()
                     {
                         Embedded = true
                     });
            vector3IntData.AddMemberData("x", new SerializeMemberAttribute());
            vector3IntData.AddMemberData("y", new SerializeMemberAttribute());
            vector3IntData.AddMemberData("z", new SerializeMemberAttribute());
            serializer.AddCustomTypeData(vector3IntData);


            // Vector2-based types
            CustomSerializedTypeData vector2Data = new CustomSerializedTypeData(typeof(Vector2),
                     new SerializeTypeAttribute()
                     {
                         Embedded = true
                     });
            vector2Data.AddMemberData("x", new SerializeMemberAttribute());
            vector2Data.AddMemberData("y", new SerializeMemberAttribute());
            serializer.AddCustomTypeData(vector2Data);


            var vec2Int = new Vector2Int();
            vec2Int.x += 5;
            vec2Int.y += 5;
            CustomSerializedTypeData vector2IntData = new CustomSerializedTypeData(typeof(Vector2Int),
                     new SerializeTypeAttribute()
                     {
                         Embedded = true
                     });
            vector2IntData.AddMemberData("x", new SerializeMemberAttribute());
            vector2IntData.AddMemberData("y", new SerializeMemberAttribute());
            serializer.AddCustomTypeData(vector2IntData);

            // Quaternion type
            CustomSerializedTypeData quaternionData = new CustomSerializedTypeData(typeof(Quaternion),
                     new SerializeTypeAttribute()
                     {
                         Embedded = true
                     });
            quaternionData.AddMemberData("x", new SerializeMemberAttribute());
            quaternionData.AddMemberData("y", new SerializeMemberAttribute());
            quaternionData.AddMemberData("z", new SerializeMemberAttribute());
            quaternionData.AddMemberData("w", new SerializeMemberAttribute());
            serializer.AddCustomTypeData(quaternionData);

            // Defineables are not embedded, and on read they are created through CreateDefineable
            // rather than a constructor.
            CustomSerializedTypeData defineableData = new CustomSerializedTypeData(typeof(Defineable),
                    new SerializeTypeAttribute()
                    {
                        Embedded = false
                    })
            {
                // The method is found by name at runtime; nameof keeps a rename in step.
                CustomCreateMethod = new MethodDelegate(typeof(SerializationComponent), nameof(CreateDefineable))
            };
            serializer.AddCustomTypeData(defineableData);
            
            // The difference between this and deserializing members of eg. UnityEngine.Object type
            // is that it wouldn't create the UnityEngine.Object itself but would deserialize its members after that.
            // This way it is consistent with serializing Defineables, where the natural thing happens.
            CustomSerializedTypeData sObjectData = new CustomSerializedTypeData(typeof(ScriptableObject), new SerializeTypeAttribute())
            {
                 CustomCreateMethod = new MethodDelegate(typeof(SerializationComponent), nameof(CreateScriptableObject))
            };
            // Only name is registered for ScriptableObject; subclass members come from their own
            // type data.
            sObjectData.AddMemberData("name", new SerializeMemberAttribute());
            serializer.AddCustomTypeData(sObjectData);           
        }

        /// <summary>
        /// Instantiates from the def the serializer passes in, through the DefRepository looked up
        /// on each call; serObj is not used.
        /// </summary>
        protected static object CreateDefineable(SerializedObjectData serObj, BaseDef BaseDef)
        {
            return GameUtl.GameComponent<DefRepository>().Instantiate(BaseDef);
        }
        protected static ScriptableObject CreateScriptableObject(SerializedObjectData serObj)
        {
            // Creates the serialized runtime type, so a ScriptableObject subclass comes back as
            // that subclass.
            return ScriptableObject.CreateInstance(serObj.SerializationType.Type);
        }
        /// <summary>
        /// Sets a static flag as a section's objects are requested, so def contents are written in
        /// full, not just referenced.
        /// </summary>
        private static IEnumerable<object> ObjectsWithDefsToWrite(IEnumerable<object> objects)
        {
            BaseDef.SerializeDefContents = true;
            return objects;
        }
        /// <summary>
        /// Clears the flag after the section is written, so the contents section that follows
        /// writes defs with the flag off.
        /// </summary>
        private static void ObjectsAndDefsWritten()
        {
            BaseDef.SerializeDefContents = false;
        }
    }
}
