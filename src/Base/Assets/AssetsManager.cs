/*
 * Reference-counts Addressables asset loads per root object. AcquireDependenciesAsync walks each
 * root by reflection to collect its AssetReferences. It raises the per-root and per-reference
 * counts, starts one async load per distinct reference, and yields frames until every load
 * callback has fired. ReleaseDependencies undoes the counts, releases a reference once its count
 * drops to 0, and forgets a root once its own count reaches 0. The two dictionaries at the bottom
 * are the shared state. Each acquire of a set of roots is expected to be matched by a release of
 * the same roots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Base.Core;
using Base.Defs;
using Base.Utils.GameConsole;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Base.Assets
{
	public class AssetsManager : DefineableBehavior
	{
		public override void Init(BaseDef def, DefRepository repo)
		{
			this.BaseDef = def;
			// The cast throws if the def given is not an AssetsManagerDef.
			this.AssetsManagerDef = (AssetsManagerDef)def;
		}

		private AssetsManagerDef AssetsManagerDef { get; set; }

		/// <summary>
		/// When positive, AcquireDependenciesAsync waits this many extra seconds after all loads
		/// finish before lowering LoadingLeft, so IsLoading stays true for that long.
		/// </summary>
		[ConsoleVariable(Alias = "assets_load_delay")]
		public static float AssetsLoad_DebugDelay { get; set; }

		/// <summary>
		/// True while any tracked root still has an acquire coroutine that has not reached its
		/// LoadingLeft decrement.
		/// </summary>
		public bool IsLoading()
		{
			using (Dictionary<object, AssetsManager.RootObjectDependencies>.Enumerator enumerator = this._loadedRootObjects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.Value.LoadingLeft > 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		public void StartAcquireDependencies(IEnumerable<object> rootObjects, object source, Type[] allowedTypes = null)
		{
			// Returns at once; the loading runs on the game's Timing scheduler, so poll IsLoading
			// to know when it is done.
			GameUtl.Game().GetComponent<global::Base.Core.Game>().Timing.Start(this.AcquireDependenciesAsync(rootObjects, source, allowedTypes), null);
		}

		public IEnumerator<NextUpdate> AcquireDependenciesAsync(IEnumerable<object> rootObjects, object source, Type[] allowedTypes = null)
		{
			// Maps each distinct reference to the root that contributed it last. This means a
			// reference shared by several roots is loaded once per call. The root is kept only for
			// error messages.
			Dictionary<AssetReference, object> refs = new Dictionary<AssetReference, object>();
			// Duplicates are removed so a root listed twice in one call is counted once.
			List<object> rootObjectsList = rootObjects.Distinct<object>().ToList<object>();
			IList<AssetsManager.RootObjectDependencies> dependencies = new List<AssetsManager.RootObjectDependencies>();
			foreach (object rootObject in rootObjectsList)
			{
				AssetsManager.RootObjectDependencies rootObjectDependencies;
				// An already tracked root reuses its cached reference list instead of being
				// scanned again, and both of its counters go up.
				if (this._loadedRootObjects.TryGetValue(rootObject, out rootObjectDependencies))
				{
					rootObjectDependencies.RefCount++;
					// Balanced by the decrement after all loads of this call complete.
					rootObjectDependencies.LoadingLeft++;
					// More than 6 outstanding acquires of one root is treated as a leak and
					// logged.
					if (rootObjectDependencies.RefCount > 6)
					{
						Debug.LogError(string.Format("Loading root {0} for {1}th time. Source {2}. This is insane!!!", rootObject, rootObjectDependencies.RefCount, source), rootObject as UnityEngine.Object);
					}
				}
				else
				{
					IList<AssetReference> references = (from r in this.GetAssetReferencesFromObject(rootObject, allowedTypes)
					where !string.IsNullOrEmpty(r.AssetGUID)
					select r).ToList<AssetReference>();
					rootObjectDependencies = new AssetsManager.RootObjectDependencies
					{
						RootObject = rootObject,
						RefCount = 1,
						LoadingLeft = 1,
						References = references
					};
					this._loadedRootObjects.Add(rootObjectDependencies.RootObject, rootObjectDependencies);
				}
				// Every reference is counted once per acquire of the root, even if it is already
				// loaded, because ReleaseDependencies decrements once per reference per release.
				// Example: root A holding r1 is acquired twice, so r1 counts 2; one release leaves
				// 1 and r1 stays loaded.
				foreach (AssetReference key in rootObjectDependencies.References)
				{
					this.IncRefCount(key);
					refs[key] = rootObject;
				}
				dependencies.Add(rootObjectDependencies);
			}
			Debug.Log(string.Format("AssetsManager started loading {0} objects. Source {1}", rootObjectsList.Count, source), source as UnityEngine.Object);
			// Starts at the number of distinct references; each Completed callback lowers it and
			// the loop below waits for 0. With no references the wait is skipped.
			int completedCount = refs.Count;
			int errorsCount = 0;
			foreach (KeyValuePair<AssetReference, object> refPair in refs)
			{
				AssetReference reference = refPair.Key;
				object obj = refPair.Value;
				reference.LoadAssetAsync<UnityEngine.Object>().Completed += delegate(AsyncOperationHandle<UnityEngine.Object> result)
				{
					// Decremented before any throw, so a failed load still lets the waiting loop
					// end.
					completedCount--;
					if (result.Status != AsyncOperationStatus.Succeeded)
					{
						errorsCount++;
						Debug.LogError(string.Format("Reference of {0} with key {1} failed to load. Reason: {2}.", obj, reference.RuntimeKey, result.OperationException?.Message), obj as UnityEngine.Object);
						throw new InvalidOperationException(string.Format("Reference of {0} with key {1} failed to load. Reason: {2}.", obj, reference.RuntimeKey, result.OperationException?.Message), result.OperationException);
					}
					if (result.Result == null)
					{
						errorsCount++;
						Debug.LogError(string.Format("Reference of {0} with key {1} failed to load. Reason: {2}.", obj, reference.RuntimeKey, result.OperationException?.Message), obj as UnityEngine.Object);
						throw new InvalidOperationException(string.Format("Reference of {0} with key {1} loaded null object.", obj, reference.RuntimeKey), result.OperationException);
					}
				};
			}
			while (completedCount > 0)
			{
				yield return NextUpdate.NextFrame;
			}
			if (AssetsManager.AssetsLoad_DebugDelay > 0f)
			{
				yield return NextUpdate.Seconds(AssetsManager.AssetsLoad_DebugDelay);
			}
			// Lowers each root of this call by one, matching the increment made above; a negative
			// value means more completions than acquires.
			foreach (AssetsManager.RootObjectDependencies dep in dependencies)
			{
				dep.LoadingLeft--;
				if (dep.LoadingLeft < 0)
				{
					Debug.LogError(string.Format("Dependency of {0} has negative {1} counter! This is wrong!", dep.RootObject, dep.LoadingLeft), dep.RootObject as UnityEngine.Object);
				}
			}
			if (errorsCount == 0)
			{
				Debug.Log(string.Format("AssetsManager finished loading {0} objects. Loaded AssetReferences {1}. Source {2}", rootObjectsList.Count, refs.Count, source), source as UnityEngine.Object);
			}
			else
			{
				Debug.LogError(string.Format("AssetsManager finished loading {0} objects with {1} errors. Loaded AssetReferences {2}. Source {3}", new object[]
				{
					rootObjectsList.Count,
					errorsCount,
					refs.Count,
					source
				}), source as UnityEngine.Object);
			}
		}

		/// <summary>
		/// Input is not de-duplicated, so a root listed twice is released twice. A root that is not
		/// tracked is only logged.
		/// </summary>
		public void ReleaseDependencies(IEnumerable<object> rootObjects, object source)
		{
			int releasedCount = 0;
			foreach (object rootObject in rootObjects)
			{
				AssetsManager.RootObjectDependencies rootObjectDependencies;
				if (this._loadedRootObjects.TryGetValue(rootObject, out rootObjectDependencies))
				{
					rootObjectDependencies.RefCount--;
					foreach (AssetReference reference in rootObjectDependencies.References)
					{
						// An asset is released only when the last counted holder of that reference
						// lets it go.
						if (this.DecRefCount(rootObject, reference) == 0)
						{
							releasedCount++;
							reference.ReleaseAsset();
						}
					}
					// The root entry is kept until every acquire of it has been released.
					if (rootObjectDependencies.RefCount == 0)
					{
						this._loadedRootObjects.Remove(rootObjectDependencies.RootObject);
					}
				}
				else
				{
					Debug.LogError(string.Format("Trying to unload {0} that is not loaded. No biggie...", rootObject), rootObject as UnityEngine.Object);
				}
			}
			Debug.Log(string.Format("AssetsManager unload {0} objects. Released AssetReferences: {1} Source {2}", rootObjects.Count<object>(), releasedCount, source), source as UnityEngine.Object);
			// With no roots left, every reference count should also be gone.
			if (this._loadedRootObjects.Count == 0 && this._loadedAssetReferencesCounts.Count != 0)
			{
				Debug.LogError("There are no root objects loaded, but there are AssetReferences loaded. Something is wrong!!!!", this);
			}
		}

		public void UnloadAll(object source)
		{
			// Snapshots the roots first because ReleaseDependencies removes entries from the
			// dictionary being enumerated. Each root is released once, so a root acquired n times
			// keeps a count of n-1.
			this.ReleaseDependencies((from pair in this._loadedRootObjects
			select pair.Value.RootObject).ToList<object>(), source);
		}

		/// <summary>
		/// Returns the new count; a count above 40 is logged as suspicious but still stored.
		/// </summary>
		private int IncRefCount(AssetReference reference)
		{
			int count;
			if (this._loadedAssetReferencesCounts.TryGetValue(reference, out count))
			{
				count++;
				if (count > 40)
				{
					Debug.LogError(string.Format("Trying to increment AssetReference count {0} / {1}, while it is {2}. This is insane!", reference.Asset, reference.RuntimeKey, count), reference.Asset);
				}
			}
			else
			{
				count = 1;
			}
			this._loadedAssetReferencesCounts[reference] = count;
			return count;
		}

		/// <summary>
		/// Returns the remaining count and removes the entry at 0. An uncounted reference is logged
		/// and yields 0, since TryGetValue leaves count at its default.
		/// </summary>
		private int DecRefCount(object objectRoot, AssetReference reference)
		{
			int count;
			if (this._loadedAssetReferencesCounts.TryGetValue(reference, out count))
			{
				count--;
				if (count == 0)
				{
					this._loadedAssetReferencesCounts.Remove(reference);
				}
				else
				{
					this._loadedAssetReferencesCounts[reference] = count;
				}
			}
			else
			{
				Debug.LogError(string.Format("Trying to decrement AssetReference count {0} / {1} for {2}, which isn't counted yet.", reference.Asset, reference.RuntimeKey, objectRoot), reference.Asset);
			}
			return count;
		}

		internal IEnumerable<AssetReference> GetAssetReferencesFromObject(object obj, Type[] allowedTypes = null)
		{
			// The HashSet collapses duplicate references; visitedObjects stops cycles between
			// objects.
			HashSet<AssetReference> refs = new HashSet<AssetReference>();
			HashSet<object> visitedObjects = new HashSet<object>();
			this.GetAssetReferencesFromObject(obj, refs, visitedObjects, allowedTypes);
			return refs;
		}

		/// <summary>
		/// Recursive walk over public instance fields only. AssetReferences are leaves, and
		/// primitive fields are skipped. List items and other field values are followed when
		/// allowedTypes is null and their type is serializable. When allowedTypes is given, they
		/// are followed only if their type matches it.
		/// </summary>
		private void GetAssetReferencesFromObject(object obj, HashSet<AssetReference> refs, HashSet<object> visitedObjects, Type[] allowedTypes)
		{
			// Guards against cycles and against scanning a shared object twice.
			if (visitedObjects.Contains(obj))
			{
				return;
			}
			visitedObjects.Add(obj);
			AssetReference assetReference = obj as AssetReference;
			if (assetReference != null)
			{
				// References with no GUID point at nothing and are skipped.
				if (!string.IsNullOrEmpty(assetReference.AssetGUID))
				{
					refs.Add(assetReference);
				}
				// An AssetReference is never walked into.
				return;
			}
			foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (!field.FieldType.IsPrimitive)
				{
					if (typeof(AssetReference).IsAssignableFrom(field.FieldType))
					{
						object value = field.GetValue(obj);
						if (value != null)
						{
							this.GetAssetReferencesFromObject(value, refs, visitedObjects, allowedTypes);
						}
					}
					else if (field.FieldType.GetInterfaces().FirstOrDefault((Type interfaceType) => typeof(IList).IsAssignableFrom(interfaceType)) != null)
					{
						// Reached when the field type implements IList, which covers arrays and
						// List<T>.
						IList list = (IList)field.GetValue(obj);
						if (list != null)
						{
							foreach (object item in list)
							{
								if (item != null)
								{
									Type itemType = item.GetType();
									// Each item is checked by its runtime type. With allowedTypes
									// set, the type must match it, and the serializable check
									// below is skipped. Without it, the item type must be
									// serializable.
									if (allowedTypes == null || this.IsTypeInArray(itemType, allowedTypes))
									{
										if (allowedTypes != null || this.IsSerializableType(itemType))
										{
											this.GetAssetReferencesFromObject(item, refs, visitedObjects, allowedTypes);
										}
									}
								}
							}
						}
					}
					else if ((allowedTypes != null && this.IsTypeInArray(field.FieldType, allowedTypes)) || this.IsSerializableType(field.FieldType))
					{
						object value = field.GetValue(obj);
						if (value != null)
						{
							if (allowedTypes == null || this.IsTypeInArray(value.GetType(), allowedTypes))
							{
								this.GetAssetReferencesFromObject(value, refs, visitedObjects, allowedTypes);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Assignability check, so a base class or interface in the array admits all of its
		/// subtypes.
		/// </summary>
		private bool IsTypeInArray(Type type, Type[] types)
		{
			foreach (Type candidate in types)
			{
				if (candidate.IsAssignableFrom(type))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// ScriptableObject subclasses count as serializable, so the walk follows fields that point
		/// at other defs.
		/// </summary>
		private bool IsSerializableType(Type type)
		{
			return type.GetCustomAttribute<SerializableAttribute>() != null || typeof(ScriptableObject).IsAssignableFrom(type);
		}

		public static void ValidateMissingAsset(AssetReference assetReference, UnityEngine.Object context)
		{
		}

		/// <summary>
		/// With any argument the command also lists root names two per line; the totals line is
		/// always printed.
		/// </summary>
		[ConsoleCommand(Command = "assets_loaded_roots", Description = "(list_all) lists all currently loaded roots.")]
		public static void DisplayLoadedRoots(IConsole console, params string[] args)
		{
			AssetsManager assetsManager = GameUtl.GameComponent<AssetsManager>();
			console.WriteLine("Currently loaded roots:");
			if (args.Length != 0)
			{
				int count = 0;
				string line = string.Empty;
				foreach (KeyValuePair<object, AssetsManager.RootObjectDependencies> pair in assetsManager._loadedRootObjects)
				{
					// Unity objects print by name, anything else through ToString.
					string rootName = pair.Key is UnityEngine.Object ? ((UnityEngine.Object)pair.Key).name : pair.Key.ToString();
					line = line + rootName + ", ";
					count++;
					if (count % 2 == 0)
					{
						console.WriteLine(line);
						line = string.Empty;
					}
				}
				if (!string.IsNullOrEmpty(line))
				{
					console.WriteLine(line);
				}
			}
			console.WriteLine(string.Format("Loaded roots: {0}; Loaded references: {1}", assetsManager._loadedRootObjects.Count, assetsManager._loadedAssetReferencesCounts.Count));
		}

		/// <summary>
		/// Root object to its dependency record; one entry per root however many times it is
		/// acquired.
		/// </summary>
		private readonly Dictionary<object, AssetsManager.RootObjectDependencies> _loadedRootObjects = new Dictionary<object, AssetsManager.RootObjectDependencies>();

		/// <summary>
		/// AssetReference to the number of acquires across all roots that still hold it.
		/// </summary>
		private Dictionary<AssetReference, int> _loadedAssetReferencesCounts = new Dictionary<AssetReference, int>();

		/// <summary>
		/// RefCount is the number of acquires not yet released. LoadingLeft is the number of
		/// acquires still in progress. References is the list cached from the first scan of the
		/// root.
		/// </summary>
		private class RootObjectDependencies
		{
			public object RootObject;

			public int RefCount;

			public int LoadingLeft;

			public IList<AssetReference> References;
		}
	}
}
