/*
 * Describes one player choice in a geoscape event: its text, the requirements that gate it, its
 * outcome and a voiceover exposed through IGeoEventSoundProvider.
 */
using System;
using AK.Wwise;
using Base.UI;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Events
{
    [Serializable]
    public class GeoEventChoice : IGeoEventSoundProvider
    {
        public LocalizedTextBind Text;

        [Header("Requirments")]
        public GeoEventChoiceRequirements Requirments;

        [Header("Outcome")]
        public GeoEventChoiceOutcome Outcome;

        public AK.Wwise.Event Voiceover;

        /// <summary>
        /// A choice with no requirements object always passes; otherwise the requirements decide
        /// for this faction and context.
        /// </summary>
        public bool PassRequirements(GeoFaction faction, GeoscapeEventContext context)
        {
            return this.Requirments == null || this.Requirments.PassRequirements(faction, context);
        }

        AK.Wwise.Event IGeoEventSoundProvider.VoiceoverAudioEvent
        {
            get
            {
                return Voiceover;
            }
        }
    }
}
