/*
 * Reads a versioned serialized stream back into an object graph, spreading the work across frames
 * through coroutines that yield whenever a TimeSlice runs out. Init opens the outer section and
 * checks the version. Each Read call then loads the type table, creates every object (some in a
 * mandated create order), fills them by calling each type's Read, and finally runs the queued
 * post-read callbacks. Object IDs map to instances in a dictionary shared by all phases, and
 * GetObjectByID exposes it. Coroutines report success through a shared ByRef<bool> rather than a
 * return value.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Serialization.Streams;
using Base.Utils;
using System;
using System.Linq;
using Dbg = Base.Utils.Dbg;

namespace Base.Serialization.General {

    public class SerializationReader : IDisposable {
        /// <summary>
        /// Pairs an object with the stream section it was read from, so a later post-read callback
        /// can build SerializedObjectData at that same position.
        /// </summary>
        public class PostReadData {
            public object Obj = null;
            public ReadStream.Section StreamSection = null;
        }

        public Serializer Serializer { get; }
        public ReadStream ReadStream { get; protected set; }

        /// <summary>
        /// Stays -1 until Init reads a version; ProcessVersion stores the value even when it
        /// rejects it.
        /// </summary>
        public int ReadVersion { get; protected set; } = -1;
        /// <summary>
        /// Filled by CreateObject, where a repeated ID makes Dictionary.Add throw; a value may be
        /// null when creation failed, and ReadObjects then skips it.
        /// </summary>
        private readonly Dictionary<int, object> _id2Object =
            new Dictionary<int, object>();

        private readonly TypeDataStore _typeData = new TypeDataStore();
        /// <summary>
        /// While true, ReadType returns the TypeData serialization type without reading an ID,
        /// because the type table that maps IDs is still being loaded.
        /// </summary>
        private bool _readingTypeData = false;
        /// <summary>
        /// While true, newly scheduled callbacks run at once instead of being added to the list
        /// that CallPostReadCallbacks is enumerating.
        /// </summary>
        private bool _invokingReadCallbacks = false;

        private List<PostReadData> _postReadCallbackObjects =
            new List<PostReadData>();

        /// <summary>
        /// Called once per object entry with the stream already at the value key; returning false
        /// aborts the whole pass.
        /// </summary>
        delegate bool ProcessObjectDelegate(int objId, bool topLevel);

        public SerializationReader(Serializer serializer) {
            Serializer = serializer;
        }

        /// <summary>
        /// Must precede Read; only version 1 is accepted, and any failure returns false.
        /// </summary>
        public bool Init(ReadStream readStream) {
            ReadStream = readStream;
            if (!ReadStream.OpenSection(true)) {
                return false;
            }
            ReadStream.ReadKey(SerializationID.VersionKey);
            if (!ReadStream.Read(out int version)) {
                return false;
            }
            if (!ProcessVersion(version)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the outer section that Init opened, so Init must have set ReadStream first.
        /// </summary>
        public void Dispose() {
            ReadStream.CloseSection();
            ReadStream.Dispose();
        }

        public IEnumerator<NextUpdate> Read(
            ByRef<IEnumerable<object>> objects,
            string sectionName,
            TimeSlice slice
        ) {
            var sectionId = SerializationID.GetID(sectionName);
            return Read(objects, sectionId, slice);
        }

        /// <summary>
        /// objects.Value is set only after every phase and all callbacks succeed, so callers detect
        /// failure by finding it still null.
        /// </summary>
        public IEnumerator<NextUpdate> Read(
            ByRef<IEnumerable<object>> objects,
            SerializationID sectionId,
            TimeSlice slice
        ) {
            objects.Value = null;
            var topLevelObjects = new List<object>();
            //Read to the proper section
            ReadStream.ReadKey(sectionId);
            ReadSection content;
            using (content = new ReadSection(ReadStream)) {
                if (!content.Success) {
                    yield break;
                }
                //Read data
                var result = new ByRef<bool>(false);
                result.Value = ReadTypeData();
                if (!result.Value) {
                    yield break;
                }

                // Type data is read synchronously, so a frame is yielded here if that step used up
                // the slice.
                if (slice.IsElapsed) {
                    yield return NextUpdate.NextFrame;
                    slice.Restart();
                }
                var createOrder = ReadCreateOrder();
                if (createOrder == null) {
                    yield break;
                }
                // CreateAllObjects must finish before ReadObjects, because reading one object can
                // reference others by ID through _id2Object.
                yield return Timing.Current.Call(
                    CreateAllObjects(result, createOrder, slice), null);
                if (!result.Value) {
                    yield break;
                }
                yield return Timing.Current.Call(
                    ReadObjects(result, topLevelObjects, slice), null);
                if (!result.Value) {
                    yield break;
                }
            }
            // Success is checked again once the using block ends, which covers a failure reported
            // while the section is being closed.
            if (!content.Success) {
                yield break;
            }
            
            // Callbacks run only after every object has been read, so they see a fully populated
            // graph.
            CallPostReadCallbacks();
            objects.Value = topLevelObjects;
        }

        /// <summary>
        /// Returns null both for unknown IDs and for IDs whose creation produced null.
        /// </summary>
        public object GetObjectByID(int objId) {
            object res = null;
            _id2Object.TryGetValue(objId, out res);
            return res;
        }

        public void SchedulePostReadCallback(PostReadData postReadData) {
            if (_invokingReadCallbacks) {
                CallPostReadCallback(postReadData);
                return;
            }
            _postReadCallbackObjects.Add(postReadData);
        }

        /// <summary>
        /// Looks up the serialization type from the object's runtime type; the SerializedObjectData
        /// is disposed right after InvokePostRead.
        /// </summary>
        void CallPostReadCallback(PostReadData postData) {
            var obj = postData.Obj;
            SerializationType serType =
                Serializer.GetSerializationType(obj.GetType());
            var typeData = _typeData.GetTypeData(serType);
            using (var data = new SerializedObjectData(serType, typeData,
                postData.StreamSection, this)) {
                serType.InvokePostRead(obj, data);
            }
        }

        void CallPostReadCallbacks() {
            _invokingReadCallbacks = true;
            foreach (var post in _postReadCallbackObjects) {
                CallPostReadCallback(post);
            }
            _postReadCallbackObjects.Clear();
            _invokingReadCallbacks = false;
        }

        public TypeData GetTypeData(SerializationType serType) {
            return _typeData.GetTypeData(serType);
        }

        private bool ProcessVersion(int version) {
            ReadVersion = version;
            if (version == 1) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the Objects section; each child section holds ObjectID, TopLevel and ObjectValue
        /// keys in that order. The first child that fails to open ends the list without error: with
        /// three entries, the fourth ReadSection fails, the loop breaks and result stays true.
        /// CreateAllObjects and ReadObjects each call this on the same key with different
        /// delegates.
        /// </summary>
        IEnumerator<NextUpdate> ProcessObjects(ByRef<bool> result,
            ProcessObjectDelegate processObj, TimeSlice slice
        ) {
            result.Value = true;
            ReadStream.ReadKey(SerializationID.ObjectsKey);
            ReadSection objects;
            using (objects = new ReadSection(ReadStream, false)) {
                if (!objects.Success) {
                    result.Value = false;
                    yield break;
                }
                do {
                    if (slice.IsElapsed) {
                        yield return NextUpdate.NextFrame;
                        slice.Restart();
                    }
                    ReadSection objectSection;
                    using (objectSection = new ReadSection(ReadStream)) {
                        if (!objectSection.Success) {
                            break; //End of the objects section
                        }
                        bool topLevel = false;
                        ReadStream.ReadKey(SerializationID.ObjectIDKey);
                        bool success = ReadStream.Read(out int objId);
                        if (success) {
                            ReadStream.ReadKey(SerializationID.TopLevelKey);
                            success = ReadStream.Read(out topLevel);
                        }
                        if (success) {
                            ReadStream.ReadKey(
                                SerializationID.ObjectValueKey);
                            success = processObj(objId, topLevel);
                        }
                        // Target is the instance the failing delegate closes over, which shows
                        // which pass was running.
                        if (!success) {
                            Dbg.Diag.LogError(
                                "Serialization reader: Error reading " +
                                $"object with ID {objId} in " +
                                $"{processObj.Target}");
                            result.Value = false;
                        }
                    }
                    // The loop continues only while every entry so far succeeded.
                    result.Value = result.Value && objectSection.Success;
                } while (result.Value);
            }
            result.Value = result.Value && objects.Success;
        }

        /// <summary>
        /// Reads TypeData entries with TypeData's own serialization type until Read returns false,
        /// which marks the end of the list. Each entry must resolve against Serializer; a
        /// resolution failure is logged and ends the loop with false.
        /// </summary>
        private bool ReadTypeData() {
            var result = true;
            _typeData.Clear();
            _readingTypeData = true;
            ReadStream.ReadKey(SerializationID.TypesKey);
            ReadSection types;
            using (types = new ReadSection(ReadStream, false)) {
                if (!types.Success) {
                    return false;
                }

                var typeDataSerType = Serializer.GetSerializationType(
                    typeof(TypeData));
                do {
                    object typeData = null;
                    var success = typeDataSerType.Read(ref typeData, this);
                    if (!success) {
                        break;
                    }
                    var typeDataCast = (TypeData)typeData;
                    success = typeDataCast.ResolveSerializationType(Serializer);
                    if (success) {
                        _typeData.AddTypeData(typeDataCast);
                    }
                    else {
                        Dbg.Diag.LogError(
                            "Serialization reader: Error reading type " +
                            $"data for type {typeDataCast.TypeName}");
                    }
                    result = result && success;
                } while (result);
            }
            result = result && types.Success;
            _readingTypeData = false;
            return result;
        }

        /// <summary>
        /// Collects IDs until Read fails at the end of the section; null means the section could
        /// not be opened or closed, and Read treats that as an abort.
        /// </summary>
        private List<int> ReadCreateOrder() {
            var createOrder = new List<int>();
            ReadStream.ReadKey(SerializationID.CreateOrderKey);
            ReadSection createSec;
            using (createSec = new ReadSection(ReadStream, false)) {
                if (!createSec.Success) {
                    return null;
                }
                while (ReadStream.Read(out int objId)) {
                    createOrder.Add(objId);
                }
            }
            if (!createSec.Success) {
                return null;
            }
            return createOrder;
        }

        /// <summary>
        /// A null object still counts as success and is recorded, so the ID stays known while its
        /// contents are skipped later.
        /// </summary>
        private bool CreateObject(int objId) {
            bool result = SerializationType.CreateObject(out object obj,
                out SerializationType serType, this);
            if (result) {
                _id2Object.Add(objId, obj);
                if (obj == null) {
                    Dbg.Diag.LogMessage(
                        "SerializationReader CreateObject: object with " +
                        $"Id {objId} of type {serType?.Type.Name} " +
                        "creation failed, object contents will not be " +
                        "deserialized");
                }
            }
            return result;
        }

        /// <summary>
        /// In the first pass, objects outside createOrder are created in stream order and the
        /// sections of ordered ones are saved; the second pass then jumps to each saved section in
        /// createOrder sequence. Example: stream holds 1, 2, 3, 5 and createOrder is [5, 2]; pass
        /// one creates 1 and 3, pass two creates 5 and then 2. An ordered ID never seen in the
        /// stream keeps a null section and fails the pass.
        /// </summary>
        private IEnumerator<NextUpdate> CreateAllObjects(ByRef<bool> result,
            List<int> createOrder, TimeSlice slice
        ) {
            // Starts false so an early exit reports failure; ProcessObjects sets it true when it
            // begins.
            result.Value = false;
            var orderedSections = createOrder.ToDictionary(i => i,
                i => (ReadStream.Section)null);

            //First create the objects not in the create order
            ProcessObjectDelegate processObj = (objId, topLevel) => {
                if (orderedSections.ContainsKey(objId)) {
                    orderedSections[objId] = ReadStream.CurrentSection;
                    return true;
                }
                return CreateObject(objId);
            };

            yield return Timing.Current.Call(
                ProcessObjects(result, processObj, slice), null);
            if (!result.Value) {
                yield break;
            }
                    
            //Then the objects in the create order
            var initialSection = ReadStream.CurrentSection;
            foreach (var objId in createOrder) {
                if (slice.IsElapsed) {
                    yield return NextUpdate.NextFrame;
                    slice.Restart();
                }

                var section = orderedSections[objId];
                result.Value = (section != null);
                if (!result.Value) {
                    break;
                }
                ReadStream.SetSection(section);
                result.Value = CreateObject(objId);
                if (!result.Value) {
                    break;
                }
            }
            ReadStream.SetSection(initialSection);
        }

        /// <summary>
        /// Top-level objects are collected in stream order before each object's contents are read
        /// through the serialization type of its runtime type.
        /// </summary>
        IEnumerator<NextUpdate> ReadObjects(ByRef<bool> result,
            List<object> topLevelObjects, TimeSlice slice
        ) {
            //Then call Read to initialize
            ProcessObjectDelegate processObj = (objId, topLevel) => {
                var obj = _id2Object[objId];
                if (obj == null) {
                    return true;
                }
                if (topLevel) {
                    topLevelObjects.Add(obj);
                }
                return
                    Serializer.GetSerializationType(obj.GetType())
                        .Read(ref obj, this);
            };
            return ProcessObjects(result, processObj, slice);
        }

        /// <summary>
        /// Outside type-table loading, reads an int type ID and maps it through the loaded table;
        /// an unknown ID or an unresolved type gives false.
        /// </summary>
        public bool ReadType(out SerializationType serType) {
            if (_readingTypeData) {
                serType = Serializer.GetSerializationType(typeof(TypeData));
                return serType != null;
            }

            serType = null;
            if (!ReadStream.Read(out int typeId)) {
                return false;
            }
            if (!_typeData.TypeId2Data.TryGetValue(typeId, out var typeData)) {
                return false;
            }
            serType = typeData?.SerializationType;
            if (serType == null) {
                return false;
            }
            return true;
        }
    }
}
