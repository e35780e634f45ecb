using System;
using System.Collections.Generic;
using System.Linq;

using Base.Defs;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace Base.Build
{
	/// <summary>
	/// Provides access to the scene data of a scene.
	/// </summary>
	[DisallowMultipleComponent]
	public class SceneDataComponent : DefineableBehavior
	{
		#region Properties

		/// <summary>
		/// The attached def.
		/// </summary>
		public SceneDataComponentDef SceneDataComponentDef => this.Def<SceneDataComponentDef>();
		/// <summary>
		/// The contained scene data.
		/// </summary>
		protected IEnumerable<SceneData> SceneData => SceneDataComponentDef?.SceneDataDefs?.Select(s => s.SceneData) ?? Array.Empty<SceneData>().Enumerate();

		#endregion

		/// <summary>
		/// Tries to find a <see cref="SceneDataComponent"/> in the active scene.
		/// </summary>
		/// <returns>The found <see cref="SceneDataComponent"/> or null.</returns>
		public static SceneDataComponent FindInScene()
		{
			// Only the active scene is searched; returns null when it holds no such component.
			return UnityUtil.GetComponent<SceneDataComponent>(SceneManager.GetActiveScene(), false);
		}

		/// <summary>
		/// Gets all scene data of the given type.
		/// </summary>
		/// <returns>Returns scene data.</returns>
		public IEnumerable<SceneData> GetSceneData(Type dataType) => SceneData.Where(dataType.IsInstanceOfType);
		/// <summary>
		/// Gets data of the specified type.
		/// </summary>
		/// <returns>Returns scene data.</returns>
		public IEnumerable<T> GetSceneData<T>() where T : SceneData => GetSceneData(typeof(T)).Cast<T>();

		#region Modify scene data

		/// <summary>
		/// Adds new data.
		/// </summary>
		/// <param name="sceneData">The data.</param>
		public void AddSceneData(SceneData sceneData)
		{
			// The type from GetDefType must derive from SceneDataDef, or this cast throws.
			SceneDataDef def = (SceneDataDef) ScriptableObject.CreateInstance(sceneData.GetDefType());
			def.SceneData = sceneData;
			// For example, data named "Spawn" in a def named "Level1" gets the name
			// "E_Spawn_Level1".
			def.name = "E_" + sceneData.Name + "_" + SceneDataComponentDef.name;
			// Unlike the SceneData property, this needs an attached def with a non-null list.
			SceneDataComponentDef.SceneDataDefs.Add(def);
		}

		/// <summary>
		/// Adds new data.
		/// </summary>
		/// <param name="data">The data.</param>
		public void AddSceneData(IEnumerable<SceneData> data)
		{
			foreach (var s in data)
			{
				AddSceneData(s);
			}
		}
		/// <summary>
		/// Removes data, but only if its equal.
		/// </summary>
		/// <param name="sceneData">The data.</param>
		public void RemoveSceneData(SceneData sceneData)
		{
			// The object casts force a reference comparison, so only this exact instance is found,
			// never a value-equal copy. Only the first matching entry goes.
			SceneDataDef def = SceneDataComponentDef.SceneDataDefs.FirstOrDefault(s => (object) s.SceneData == (object) sceneData);
			if (def == null) return;
			SceneDataComponentDef.SceneDataDefs.Remove(def);
			// It is taken out of the list before being destroyed, so the list never holds a
			// destroyed def. Passing true lets it be destroyed even when it is an asset.
			DestroyImmediate(def, true);
		}

		/// <summary>
		/// Removes all given data, but only if its equal.
		/// </summary>
		/// <param name="data">The data.</param>
		public void RemoveSceneData(IEnumerable<SceneData> data)
		{
			foreach (var s in data)
			{
				RemoveSceneData(s);
			}
		}

		/// <summary>
		/// Replaces new and old data.
		/// </summary>
		/// <param name="data">The new valid data.</param>
		public void ReplaceSceneData(List<SceneData> data)
		{
			// Entries already contained, by Equals, are skipped.
			List<SceneData> newData = data.Where(d => !SceneData.Contains(d)).ToList();
			// Every stored entry whose exact runtime type matches a new entry is marked for
			// replacement. ToList is needed because the removal below changes the list being
			// queried.
			List<SceneData> oldData = SceneDataComponentDef.SceneDataDefs.Where(def => newData.Any(d => d.GetType() == def.SceneData.GetType())).Select(def => def.SceneData).ToList();
			RemoveSceneData(oldData);
			// Adding after removing keeps the new entries out of the removal pass.
			AddSceneData(newData);
		}

		#endregion

		private void TriggerSaveInEditor()
		{
		}
	}

	/// <summary>
	/// Contains scene data.
	/// </summary>
	[DontCreateDefaultDefInstance]
	[CreateAssetMenu(fileName = nameof(SceneDataComponentDef), menuName = "Defs/Build/" + nameof(SceneDataComponentDef))]
	public class SceneDataComponentDef : BaseDef
	{
		#region Values

		/// <summary>
		/// The data.
		/// </summary>
		public List<SceneDataDef> SceneDataDefs;

		#endregion

		protected void OnEnable()
		{
			base.OnEnable();
			if (SceneDataDefs == null) return;
			// Entries whose data failed to load as null are dropped whenever the asset is enabled.
			SceneDataDefs.RemoveWhere(d => d.SceneData == null);
		}
	}

	/// <summary>
	/// Scene data def. Do not create at runtime!
	/// </summary>
	[DontCreateDefaultDefInstance]
	public abstract class SceneDataDef : BaseDef
	{
		/// <summary>
		/// The serialized data.
		/// </summary>
		public abstract SceneData SceneData { get; set; }
	}

	/// <summary>
	/// Definds the data type for <see cref="SceneData"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class SceneDataDefTypeAttribute : Attribute
	{
		/// <summary>
		/// The runtime type.
		/// </summary>
		public Type Type;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="type">The serialized type.</param>
		public SceneDataDefTypeAttribute(Type type)
		{
			Type = type;
		}
	}
}
