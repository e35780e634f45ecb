/*
 * Creates actors from defs at runtime and removes them; spawned actors get a unique name, a map
 * parent, optional instance data and play entry.
 */
using Base.Core;
using Base.Defs;
using Base.Levels;
using UnityEngine;

namespace Base.Entities
{
	public static class ActorSpawner
	{
		private static DefRepository Repo => GameUtl.Game().GetComponent<DefRepository>();

		public static T SpawnActor<T>(BaseDef def, ActorInstanceData instanceData = null, bool callEnterPlayOnActor = true) where T : ActorComponent
		{
			T actor = Repo.Instantiate<T>(def);
			Level level = GameUtl.LevelComponentOf(actor.gameObject);
			BaseMap map = level.GetComponent<BaseMap>();
			// A "(Clone)" suffix in the name is replaced by the map's next spawned-actor id, so
			// "Tank(Clone)" with id 7 becomes "Tank_7".
			actor.gameObject.name = actor.gameObject.name.Replace("(Clone)", $"_{map.NextSpawnedActorID}");
			map.SetActorRootParent(actor);

			// Attached before DoEnterPlay, which reads and applies this data.
			if (instanceData != null) {
				InstanceDataComponent.SetInstanceData(actor.gameObject, instanceData);
			}

			// Call the DoEnterPlay if the level is playing
			if (callEnterPlayOnActor && level.IsPlaying) {
				actor.DoEnterPlay();
			}
			return actor;
		}

		public static void DestroyActor(ActorComponent actor)
		{
			actor.OnExitPlay();
			Object.Destroy(actor.gameObject);
		}
	}
}
