/*
 * A serializable NavMesh agent type ID that looks up its name and build settings from Unity's
 * NavMesh settings.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

namespace Base.Utils {
    [Serializable]
    public struct UnityAgent {
        [SerializeField] private int _id;

        public int Id {
            get => _id;
            set => _id = value;
        }
        
        /// <summary>
        /// An unknown ID gets settings whose agentTypeID differs from it, which makes this false.
        /// </summary>
        public bool Valid => Settings.agentTypeID == _id;

        public string Name => NavMesh.GetSettingsNameFromID(_id);

        public NavMeshBuildSettings Settings => NavMesh.GetSettingsByID(_id);

        public UnityAgent(int id) {
            _id = id;
        }
    }
}
