/*
 * Serialized params for a tutorial run: a list of tutorial scene bindings and the geoscape scene
 * binding.
 */
using System;
using System.Collections.Generic;
using Base.Levels;
using Base.Serialization;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Params
{
    [SerializeType]
    [Serializable]
    public class TutotiralGameParams : ILevelParams
    {
        public List<LevelSceneBinding> TutorialSceneBinding;
        public LevelSceneBinding GeoscapeSceneBinding;
    }
}
