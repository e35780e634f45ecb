/*
 * Supplies the Geoscape level's save data as one Data record, holding the level controller's
 * instance data and a list of the map's GeoActor actors, and restores the level instance data on
 * load.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Serialization;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
	public class GeoLevelSavegame : MonoBehaviour, ISavegameProvider
	{
        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
        public class Data
        {
            public GeoLevelInstanceData LevelInstanceData;
            public List<GeoActor> Actors;
        }

        #region ISavegameProvider
        public IEnumerable<object> GetObjectsToWrite()
		{
            return new[]
            {
                new Data
                {
                    // Both components are looked up on this same game object.
                    LevelInstanceData = gameObject.GetComponent<GeoLevelController>().RecordInstanceData(),
                    Actors = gameObject.GetComponent<GeoMap>().GetActors<GeoActor>().ToList()
                }
            }.Enumerate();
		}

		public void SetReadObjects(IEnumerable<object> deserialized)
		{
			// Single throws unless exactly one Data record is among the deserialized objects.
			var geoLevelSavegameData = deserialized.OfType<Data>().Single<Data>();
			InstanceDataComponent.SetInstanceData<GeoLevelInstanceData>(gameObject, geoLevelSavegameData.LevelInstanceData);
		}
		#endregion
	}
}
