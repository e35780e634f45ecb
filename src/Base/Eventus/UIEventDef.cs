using System.Collections.Generic;
using Base.Audio;
using Base.Defs;
using UnityEngine;

namespace Base.Eventus
{
    /// <summary>
    /// An event of the user interface; it plays its audio data.
    /// </summary>
    [CreateAssetMenu(fileName = "UIEventDef", menuName = "Defs/Events/UIEventDef")]
    [DontCreateDefaultDefInstance]
    public class UIEventDef : BaseEventDef
    {
        public AudioEventData AudioData;

        public override List<BaseEventData> EventDataHandlers
        {
            get
            {
                var handlers = new List<BaseEventData>(1);
                if (AudioData != null)
                {
                    handlers.Add(AudioData);
                }
                return handlers;
            }
        }
    }
}
