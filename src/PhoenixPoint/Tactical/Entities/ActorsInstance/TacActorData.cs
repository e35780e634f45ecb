/*
 * Describes one tactical actor as data and turns it into runtime defs for spawning.
 * GenerateInstanceComponentSetDef copies ComponentSetTemplate into a runtime ComponentSetDef and
 * applies OverrideComponentDefs through AddOrReplaceComponent. GenerateInstanceData builds
 * instance data from the template's first ActorComponentDef and copies in the extra tags, view
 * element and name.
 */
using System;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.UI;

namespace PhoenixPoint.Tactical.Entities.ActorsInstance
{
	[Serializable]
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class TacActorData
	{
		public string Name;

		public bool LocalizeName;

		public GameTagDef[] GameTags = new GameTagDef[0];

		public ObjectDef PrefabSource;

		public ObjectDef[] OverrideComponentDefs = new ObjectDef[0];

		public ComponentSetDef ComponentSetTemplate;

		public ViewElementDef ViewElementDef;

		public string GetName()
		{
			// LocalizeName is passed inverted as the second argument of the text bind.
			return new LocalizedTextBind(Name, !LocalizeName).Localize();
		}

		public virtual ComponentSetDef GenerateInstanceComponentSetDef()
		{
			// Works on a runtime copy, so changes below stay off the shared template.
			ComponentSetDef componentSetDef = GameUtl.GameComponent<DefRepository>().CreateRuntimeDef<ComponentSetDef>(ComponentSetTemplate);
			// Falls back to the template itself when no PrefabSource is set.
			componentSetDef.PrefabSource = (PrefabSource != null) ? PrefabSource : ComponentSetTemplate;
			// ToArray gives the copy its own array, so the in-place writes in
			// AddOrReplaceComponent never touch the template's Components array.
			componentSetDef.Components = componentSetDef.Components.ToArray();
			if (OverrideComponentDefs != null && OverrideComponentDefs.Length != 0)
			{
				ObjectDef[] overrideComponentDefs = OverrideComponentDefs;
				foreach (ObjectDef objectDef in overrideComponentDefs)
				{
					// Each override is matched by its own runtime type, so a later override of the
					// same type replaces an earlier one.
					AddOrReplaceComponent(ref componentSetDef.Components, objectDef.GetType(), objectDef);
				}
			}
			return componentSetDef;
		}

		public virtual ActorInstanceData GenerateInstanceData()
		{
			// First throws if the template holds no ActorComponentDef, so every template used here
			// needs one.
			ActorInstanceData result = ComponentSetTemplate.Components.OfType<ActorComponentDef>().First().CreateInstanceData();
			TacActorBaseInstanceData tacInstanceData = result as TacActorBaseInstanceData;
			if (tacInstanceData != null)
			{
				tacInstanceData.AdditionalGameTags = GameTags.ToList();
				tacInstanceData.OverrideViewElement = ViewElementDef;
				// The name override is set only for a non-empty Name, so an unnamed actor keeps
				// the component's own name.
				if (!string.IsNullOrEmpty(Name))
				{
					tacInstanceData.OverrideName = new LocalizedTextBind(Name, !LocalizeName);
				}
			}
			return result;
		}

		protected static void AddOrReplaceComponent(ref ObjectDef[] components, Type compType, ObjectDef comp = null, Action<ObjectDef> initAction = null)
		{
			DefRepository defRepository = GameUtl.GameComponent<DefRepository>();
			// Matches an entry whose type is compType or a base of it.
			ObjectDef existing = components.FirstOrDefault((ObjectDef c) => c.GetType().IsAssignableFrom(compType));
			// Either clones the given comp or creates a fresh def of compType, so the caller's def
			// is never stored directly.
			ObjectDef newComponent = (comp != null) ? (ObjectDef)defRepository.CreateRuntimeDef(comp) : (ObjectDef)defRepository.CreateRuntimeDef((BaseDef)null, compType);
			initAction?.Invoke(newComponent);
			if (existing == null)
			{
				// A new entry goes just before the last one: [A,B,C] becomes [A,B,New,C].
				Array.Resize(ref components, components.Length + 1);
				components[components.Length - 1] = components[components.Length - 2];
				components[components.Length - 2] = newComponent;
			}
			else
			{
				int existingIndex = Array.IndexOf(components, existing);
				components[existingIndex] = newComponent;
			}
		}
	}
}
