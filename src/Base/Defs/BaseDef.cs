/*
 * Defines the def system: ScriptableObject defs describe what to create, and a scene repository
 * indexes them by GUID and builds instances from them. A def maps to its target type through an
 * attribute or by dropping the Def suffix. DefRepository.CreateInstance uses that type to choose
 * between prefab instantiation, AddComponent, ScriptableObject creation and plain construction.
 * Instantiate then hands the result back to the def, so Defineable objects get their def and
 * initialize. Runtime defs are cloned or created at play time and registered in the same GUID map.
 * During serialization defs are written as GUIDs and resolved or recreated through the repository
 * on load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Base.Assets;
using Base.Core;
using Base.Serialization;
using Base.Serialization.General;
using Base.Utils;
using UnityEngine;

namespace Base.Defs;

public static class DefineableExtensions
{
    /// <summary>
    /// Casts the object's stored def to a concrete def type; a mismatched T throws
    /// InvalidCastException.
    /// </summary>
    [DebuggerStepThrough]
    public static T Def<T>(this Defineable defineable) where T : BaseDef
    {
        return (T)defineable.BaseDef;
    }
}

/// <summary>
/// Placed on a def class to name its target type directly, or with TargetNamespace to move the
/// suffix-derived name into another namespace.
/// </summary>
public class DefTarget : Attribute
{
    public Type Type;
    public string TargetNamespace;

    public DefTarget(Type type = null)
    {
        Type = type;
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class DontCreateDefaultDefInstanceAttribute : Attribute
{}

/// <summary>Specifies that the #ref{Def} navigator shouldn't try to display this type inline and instead create an expand button.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class DontExpandInInspectorAttribute : Attribute
{}

[SerializeType]
public class BaseDef : ScriptableObject, IValidated
{
    public delegate void GuidSerializedDelegate(BaseDef def);
    /// <summary>
    /// Cache of resolved target types per def class, filled by GetTargetType; a null result is
    /// cached too, so a failed lookup is not repeated.
    /// </summary>
    protected static Dictionary<Type, Type> _defTargets = new();

    /// <summary>
    /// When set, runtime defs are serialized with all their members instead of only their GUID; see
    /// ShouldSerializeMember.
    /// </summary>
    public static bool SerializeDefContents = false;

    [HideInInspector] public string Guid;
    [HideInInspector] public string ResourcePath;

    /// <summary>
    /// Serialized in place of the def contents; each read of the getter raises OnGuidSerialized,
    /// letting subscribers track each def whose GUID is written.
    /// </summary>
    private string SerializationGuid
    {
        get {
            OnGuidSerialized?.Invoke(this);

            return Guid;
        }
    }

    /// <summary>
    /// Defs without a prefab return null, which makes CreateInstance skip its prefab branch.
    /// </summary>
    public virtual UnityEngine.Object GetPrefab()
    {
        return null;
    }

    public virtual Type GetTargetType()
    {
        Type defType = GetType();
        Type type;

        if (_defTargets.TryGetValue(defType, out type))
        {
            return type;
        }

        // Only an attribute declared on this exact class counts, because inherit is false, so
        // subclasses fall back to the naming rule unless they carry their own attribute.
        DefTarget target = defType.GetCustomAttribute<DefTarget>(false);

        if (target?.Type != null)
        {
            type = target.Type;
        }
        else
        {
            // Example: Base.Entities.Abilities.AbilityDef becomes Base.Entities.Abilities.Ability,
            // searched in the def's own assembly by swapping the name inside its
            // assembly-qualified name; a class name not ending in Def leaves type null.
            string defName = defType.FullName;
            if (defName.EndsWith("Def", StringComparison.Ordinal))
            {
                string typeName = defName.Substring(0, defName.Length - 3);
                if (target?.TargetNamespace != null)
                {
                    // Replace swaps each occurrence of the namespace text, so Foo.Defs.BarDef with
                    // TargetNamespace Foo.Game becomes Foo.Game.Bar.
                    typeName = typeName.Replace(defType.Namespace, target.TargetNamespace);
                }
                type = Type.GetType(defType.AssemblyQualifiedName.Replace(defName, typeName));
            }
        }

        _defTargets.Add(defType, type);

        return type;
    }

    /// <summary>
    /// Reverse of GetTargetType: it first scans BaseDef subclasses in the target's assembly for a
    /// DefTarget naming the target, then tries the target's full name plus Def in that assembly,
    /// and returns null when neither resolves.
    /// </summary>
    public static Type GetDefType(Type targetType)
    {
        Type defType = Global.GetSubclassesOf(typeof(BaseDef), targetType.Assembly)
            .FirstOrDefault((Type t) => t.GetCustomAttribute<DefTarget>(false)?.Type == targetType);

        if (defType != null)
        {
            return defType;
        }

        string defName = targetType.FullName + "Def";
        defType = Type.GetType(targetType.AssemblyQualifiedName.Replace(targetType.FullName, defName));
        return defType;
    }

    /// <summary>
    /// Only gives a def to a Defineable that has none yet, so a prefab component that
    /// CreateInstance already set up is not initialized again; other objects are left untouched.
    /// </summary>
    public virtual void InitInstance(object instance, DefRepository repo)
    {
        Defineable defineable = instance as Defineable;
        if (defineable != null && defineable.BaseDef == null)
        {
            defineable.Init(this, repo);
        }
    }

    /// <summary>
    /// Custom creation for deserialized def references: the GUID is looked up in the repository of
    /// the serializer's SerializationComponent context, and if it is missing, a runtime def of the
    /// serialized type is created under that GUID, so later references resolve to the same object.
    /// </summary>
    [SerializeCustomCreate]
    private static BaseDef ResolveOrCreateBaseDef(SerializedObjectData serObj, String SerializationGuid)
    {
        var dserializer = serObj.Serializer.GetContext<SerializationComponent>();

        DefRepository DefRepository = dserializer.Repo;

        var resolvedBaseDef = DefRepository.GetDef(SerializationGuid);

        var resolvedType = serObj.SerializationType;

        if (resolvedBaseDef == null)
        {
            resolvedBaseDef = DefRepository.CreateRuntimeDef(null, resolvedType.Type, SerializationGuid);
        }

        // A type mismatch is only logged; the found def is still returned.
        if (!resolvedType.Type.IsInstanceOfType(resolvedBaseDef))
        {
            UnityEngine.Debug.LogError($"{resolvedBaseDef} type changed, not {resolvedType.Type} anymore!!!!");
        }

        return resolvedBaseDef;
    }

    /// <summary>
    /// Decides per member what gets written: everything for runtime defs when SerializeDefContents
    /// is on, otherwise only the SerializationGuid member is marked true.
    /// </summary>
    [SerializeCallback(Kind = SerializationCallback.ShouldSerializeMember)]
    private static NullableBoolStates ShouldSerializeMember(BaseDef def, SerializationMember serMember)
    {
        // serialize the whole def if it is a runtime instance
        if (SerializeDefContents && serMember.SerializationType.Serializer.GetContext<SerializationComponent>().Repo.IsRuntimeDef(def))
        {
            return NullableBoolStates.True;
        }

        return NullableHelper.ToNullableBool(serMember.MemberInfo.Name == "SerializationGuid");
    }

    protected void Reset()
    {

    }

    protected void OnValidate()
    {

    }

    protected void OnEnable()
    {

    }

    protected void OnDisable()
    {

    }

    public override string ToString()
    {
        return name;
    }

    /// <summary>
    /// Hook called by CreateRuntimeDef after a field-by-field copy, when copied reference fields
    /// still point at the original's objects.
    /// </summary>
    public virtual void UnshareMembers()
    {
    }

    public virtual void ValidateObject()
    {
    }

    /// <summary>
    /// Static, so subscribers hear about every def whose SerializationGuid is read, whichever
    /// repository it belongs to.
    /// </summary>
    public static event GuidSerializedDelegate OnGuidSerialized;

}

/// <summary>
/// MonoBehaviour base for objects built from a def: initialization runs from Awake when the def is
/// already assigned, or from DefRepository after instantiation, and Done runs on destroy only if
/// initialization finished.
/// </summary>
[Serializable]
[SerializeType(InheritCustomCreateFrom = typeof(Defineable), InheritCustomSerialization = false)]
public class DefineableBehavior : MonoBehaviour, Defineable
{
    [SerializeField]
    protected BaseDef _baseDef;

    public BaseDef BaseDef
    {
        get
        {
            return _baseDef;
        }
        // DefChanging runs before the field changes, so overrides still see the old def in
        // _baseDef; assigning the same def does nothing.
        set
        {
            if(_baseDef == value)
            {
                return;
            }

            DefChanging(_baseDef, value);

            _baseDef = value;
        }
    }

    /// <summary>
    /// Set by InitializationFinished; OnDestroy calls Done only when this is true.
    /// </summary>
    bool _initializeCalled = false;

    public virtual void Init(BaseDef def, DefRepository repo)
    {
        BaseDef = def;
        CallInitialize();
    }

    protected virtual bool CanInitialize()
    {
        return true;
    }

    /// <summary>
    /// Initialize runs first and InitializationFinished after it, so work that needs everything
    /// initialized belongs in the latter; an override of InitializationFinished that skips base
    /// leaves the flag unset, and Done then never runs.
    /// </summary>
    public void CallInitialize()
    {
        if (CanInitialize())
        {
            Initialize();
            InitializationFinished();
        }
    }

    public virtual void Initialize()
    {
        // finish initialization in InitializationFinished so we know that everything has been initialized

    }

    public virtual void InitializationFinished()
    {
        _initializeCalled = true;
    }

    protected virtual void DefChanging(BaseDef prevDef, BaseDef newDef)
    {
    }

    public virtual void Done()
    {

    }

    /// <summary>
    /// Prefab copies made by DefRepository.CreateInstance skip this, because CreatingInstance is
    /// true during Instantiate and the repository calls CallInitialize itself once the def is set.
    /// </summary>
    protected void Awake()
    {
        if (BaseDef != null && !DefRepository.CreatingInstance)
        {
            CallInitialize();
        }
    }

    protected void Start()
    {
    }

    protected void OnDestroy()
    {
        if (_initializeCalled)
            Done();
    }

    public override string ToString()
    {
        return name;
    }
}

/// <summary>
/// Scene-level def registry; the negative execution order makes Unity run its callbacks ahead of
/// scripts at the default order.
/// </summary>
[UnityEngine.DefaultExecutionOrder(-140)]
[DontCreateDefaultDefInstance]
public class DefRepository : MonoBehaviour
{
    /// <summary>
    /// True only while CreateInstance instantiates a prefab; the finally block resets it even if
    /// Instantiate throws.
    /// </summary>
    public static bool CreatingInstance
    {
        get;
        private set;
    }

    public DefRepositoryDef DefRepositoryDef;

    /// <summary>
    /// GUID-to-def map, built lazily from DefRepositoryDef.AllDefs and extended with runtime defs.
    /// </summary>
    Dictionary<string, BaseDef> _guid2Def;

    void AssureGuid2Def()
    {
        if (_guid2Def == null)
        {
            List<BaseDef> allDefs = DefRepositoryDef.AllDefs;
            var guidDict = new Dictionary<string, BaseDef>();

            foreach (var def in allDefs)
            {
                BaseDef existingDef;
                // A duplicate GUID is logged, and the later def in AllDefs replaces the earlier
                // one.
                if (guidDict.TryGetValue(def.Guid, out existingDef))
                {
                    UnityEngine.Debug.LogError($"Duplicated def GUIDs: {existingDef} {def}", def);
                }
                guidDict[def.Guid] = def;
            }

            _guid2Def = guidDict;
        }
    }

    /// <summary>
    /// Returns null for an unknown GUID rather than throwing.
    /// </summary>
    public BaseDef GetDef(string guid)
    {
        AssureGuid2Def();
        BaseDef def;
        _guid2Def.TryGetValue(guid, out def);
        return def;
    }

    public IEnumerable<T> GetAllDefs<T>() where T : BaseDef
    {
        AssureGuid2Def();
        return _guid2Def.Values.OfType<T>();
    }

    /// <summary>
    /// The defs of the type, and with includeInherited of its subtypes too.
    /// </summary>
    public IEnumerable<BaseDef> GetAllDefs(Type type, bool includeInherited)
    {
        AssureGuid2Def();
        return _guid2Def.Values.Where(d => includeInherited ? type.IsInstanceOfType(d) : d.GetType() == type);
    }

    /// <summary>
    /// Builds an object of the def's target type without initializing it through the def; the
    /// branch depends on whether a prefab exists and on what the target type derives from.
    /// </summary>
    public static object CreateInstance(
        BaseDef def,
        GameObject gameObject = null,
        Vector3? position = null,
        Quaternion? rotation = null,
        bool instantiateInWorldSpace = false)
    {
        if (def == null)
        {
            throw new NullReferenceException("Trying to instantiate object from a null def");
        }

        object obj = null;
        Type targetType = def.GetTargetType();
        if (targetType == null)
        {
            throw new NullReferenceException($"Target type of def {def.GetType().Name} has a null target type");
        }

        bool validForComponet = typeof(Component).IsAssignableFrom(targetType);
        bool validForUnityObject = typeof(UnityEngine.Object).IsAssignableFrom(targetType);
        UnityEngine.Object prefab = def.GetPrefab();

        if (prefab != null && validForUnityObject)
        {
            try
            {
                CreatingInstance = true;

                // Either value alone selects the positioned overload, with the other defaulting to
                // zero or identity; for example, passing only a rotation places the copy at the
                // origin.
                if (position != null || rotation != null)
                {
                    obj = UnityEngine.Object.Instantiate(prefab, position ?? Vector3.zero,
                        rotation ?? Quaternion.identity,
                        gameObject != null ? gameObject.transform : null);
                }
                else
                {
                    obj = UnityEngine.Object.Instantiate(prefab, gameObject != null ? gameObject.transform : null,
                        instantiateInWorldSpace);
                }
            }
            finally
            {
                CreatingInstance = false;
            }

            // For a component target the prefab must be a GameObject, since the copy is cast to
            // one here.
            if (validForComponet)
            {
                DefineableBehavior[] defineables = ((GameObject)obj).GetComponentsInChildren<DefineableBehavior>();

                bool setGameObject = true;
                // The first behavior whose exact type is the target becomes the result and
                // receives this def; every behavior found, matched or not, is then initialized,
                // and if none matches the GameObject itself is returned.
                foreach (DefineableBehavior defineable in defineables)
                {
                    if (defineable.GetType() == targetType && setGameObject)
                    {
                        setGameObject = false;
                        obj = defineable;
                        if (defineable.BaseDef != def)
                        {
                            defineable.BaseDef = def;
                        }
                    }

                    defineable.CallInitialize();
                }
            }
        }
        else if (validForComponet)
        {
            // Without a host GameObject, a new one named after the def is created.
            if (gameObject == null)
            {
                gameObject = new GameObject();
                gameObject.name = def.name;
            }

            obj = gameObject.AddComponent(targetType);
        }
        else if (typeof(ScriptableObject).IsAssignableFrom(targetType))
        {
            obj = ScriptableObject.CreateInstance(targetType);
        }
        else
        {
            // Plain classes need a public parameterless constructor here.
            obj = Activator.CreateInstance(targetType);
        }

        return obj;
    }

    public object Instantiate(
        BaseDef def,
        GameObject gameObject = null,
        Vector3? position = null,
        Quaternion? rotation = null,
        bool instantiateInWorldSpace = false)
    {
        // InitInstance after creation is what gives component, ScriptableObject and plain results
        // their def; prefab components already set above are skipped there.
        object obj = CreateInstance(def, gameObject, position, rotation, instantiateInWorldSpace);
        def.InitInstance(obj, this);
        return obj;
    }

    /// <summary>
    /// Returns obj when it already is the type; for component types it looks the component up on
    /// obj's GameObject, with obj being either a GameObject or any component on it; otherwise it
    /// returns null.
    /// </summary>
    public static object GetInstance(object obj, Type type)
    {
        if (type.IsInstanceOfType(obj))
        {
            return obj;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject == null && obj is Component cmp)
            {
                gameObject = cmp.gameObject;
            }
            if (gameObject != null)
            {
                return gameObject.GetComponent(type);
            }
        }
        return null;
    }

    public static T CastInstance<T>(object obj) where T : class
    {
        return (T)GetInstance(obj, typeof(T));
    }

    public T Instantiate<T>(
        BaseDef def,
        GameObject gameObject = null,
        Vector3? position = null,
        Quaternion? rotation = null,
        bool instantiateInWorldSpace = false)
        where T : class
    {
        object obj = Instantiate(def, gameObject, position, rotation, instantiateInWorldSpace);
        T genericObj = CastInstance<T>(obj);
        // Throws rather than returning null when the created object cannot be turned into T.
        if (genericObj == null)
        {
            throw new NullReferenceException("DefRepository.Instantiate<> cannot cast created " + obj.GetType().Name + " (from " + def.name + ") object to the required type " + typeof(T).Name);
        }
        return genericObj;
    }

    /// <summary>
    /// Prefab-based components take their whole GameObject with them; other Unity objects are
    /// destroyed alone, and non-Unity objects are ignored.
    /// </summary>
    public void Destroy(Defineable obj)
    {
        Component cmp = obj as Component;
        if (cmp != null && obj.BaseDef.GetPrefab())
        {
            UnityEngine.Object.Destroy(cmp.gameObject);
            return;
         }

        UnityEngine.Object unityObj = obj as UnityEngine.Object;
        if (unityObj != null)
        {
            UnityEngine.Object.Destroy(unityObj);
        }
    }

    // Runtime defs

    // type to def in insertion order
    MultiDictionary<Type, BaseDef> _runtimeDefs = new MultiDictionary<Type, BaseDef>();

    /// <summary>
    /// Without a type, the new def takes the original's type, so original must then be non-null.
    /// For the same type Unity clones original; otherwise a new instance gets all instance fields
    /// copied by reflection and then UnshareMembers. Dictionary.Add throws ArgumentException if the
    /// GUID is already registered.
    /// </summary>
    public BaseDef CreateRuntimeDef(BaseDef original, Type type = null, string guid = null)
    {
        if (type == null)
        {
            type = original.GetType();
        }

        BaseDef def = null;

        if (type == original?.GetType())
        {
            def = UnityEngine.Object.Instantiate(original);
        }
        else
        {
            def = (BaseDef) ScriptableObject.CreateInstance(type);

            if (original != null)
            {
                // copy data
                ReflectionHelper.CopyFields(original, def, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

                def.UnshareMembers();
            }
        }

        def.Guid = guid ?? global::System.Guid.NewGuid().ToString();
        AssureGuid2Def();
        _guid2Def.Add(def.Guid, def);

        // Keyed by the requested type, which is the def's exact type; DestroyRuntimeDef and
        // IsRuntimeDef rely on this by looking it up with GetType().
        _runtimeDefs.Add(type, def);

        return def;
    }

    public T CreateRuntimeDef<T>(BaseDef original = null) where T : BaseDef
    {
        return (T) CreateRuntimeDef(original, typeof(T));
    }

    /// <summary>
    /// Undoes CreateRuntimeDef: removes the def from both maps, then destroys the object.
    /// </summary>
    public void DestroyRuntimeDef(BaseDef instance)
    {
        _runtimeDefs.Remove(instance.GetType(), instance);
        _guid2Def.Remove(instance.Guid);
        UnityEngine.Object.Destroy(instance);
    }

    public IEnumerable<BaseDef> GetRuntimeDefs(Type type, bool includeInherited)
    {
        if (includeInherited)
        {
            // Collects the lists of every registered key that the type is assignable from, the
            // type itself included.
            return _runtimeDefs.Keys.Where(type.IsAssignableFrom).SelectMany(
                (Type t) => _runtimeDefs.GetList(t) ?? Global.Enumerate<BaseDef>());
        }

        IEnumerable<BaseDef> list = _runtimeDefs.GetList(type);

        return list ?? Global.Enumerate<BaseDef>(Array.Empty<BaseDef>());
    }

    public IEnumerable<T> GetRuntimeDefs<T>(bool includeInherited)
    {
        return GetRuntimeDefs(typeof(T), includeInherited).Cast<T>();
    }

    /// <summary>
    /// Only defs made by CreateRuntimeDef count; asset defs from AllDefs return false.
    /// </summary>
    public bool IsRuntimeDef(BaseDef def)
    {
        return GetRuntimeDefs(def.GetType(), false).Contains(def);
    }

    /// <summary>
    /// With includeInherited, the entries of the type and all its subtypes are removed from
    /// _runtimeDefs along with their destroyed instances.
    /// </summary>
    public void ClearRuntimeDefs(Type type, bool includeInherited)
    {
        // A null type means all runtime defs: each one is unregistered by GUID and destroyed
        // before its type entries are dropped below.
        GetRuntimeDefs(type ?? typeof(BaseDef), type == null || includeInherited).ForEach((BaseDef inst) =>
        {
            _guid2Def.Remove(inst.Guid);
            UnityEngine.Object.Destroy(inst);
        });

        if (type == null)
        {
            _runtimeDefs.Clear();
        }
        else if (includeInherited)
        {
            // ToList snapshots the keys so that removing entries does not disturb the enumeration.
            foreach (Type t in _runtimeDefs.Keys.Where(type.IsAssignableFrom).ToList())
            {
                _runtimeDefs.Remove(t);
            }
        }
        else
        {
            _runtimeDefs.Remove(type);
        }
    }

    public void ClearRuntimeDefs<T>(bool includeInherited)
    {
        ClearRuntimeDefs(typeof(T), includeInherited);
    }

}

[CreateAssetMenu(fileName = "DefRepositoryDef", menuName = "Defs/Defs/DefRepository")]
public class DefRepositoryDef : BaseDef
{
    /// <summary>
    /// Source of the GUID map; an asset def can be found by GUID only if it is listed here.
    /// </summary>
    public List<BaseDef> AllDefs;
}

public static class IndexerUtil
{
    /// <summary>
    /// A negative Index marks an invalid indexer; 0 and above are valid.
    /// </summary>
    public static bool IsValid(this Indexer ind) => ind.Index >= 0;
}
