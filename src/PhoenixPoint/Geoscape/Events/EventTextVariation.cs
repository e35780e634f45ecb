/*
 * Picks the localized text for a geoscape event, choosing between a general and an alternate
 * wording by the sex of the site haven's leader, and supplies a voiceover event through
 * IGeoEventSoundProvider.
 */
using System;
using AK.Wwise;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Events
{
    [Serializable]
    public class EventTextVariation : IGeoEventSoundProvider
    {
        public LocalizedTextBind General;

        public LocalizedTextBind Alt;

        public AK.Wwise.Event Voiceover;

        AK.Wwise.Event IGeoEventSoundProvider.VoiceoverAudioEvent
        {
            get
            {
                return Voiceover;
            }
        }

        public string GetText(GeoscapeEventContext context)
        {
            if (string.IsNullOrEmpty(this.Alt?.LocalizationKey))
            {
                return this.General?.Localize(null) ?? string.Empty;
            }
            GeoHaven haven = context.Site?.GetComponent<GeoHaven>();
            if (haven == null)
            {
                return this.General?.Localize(null) ?? string.Empty;
            }
            // A male leader gets General and any other value gets Alt; a null result from either
            // falls back to an empty string.
            return ((haven.Leader.Identity.Sex == GeoCharacterSex.Male) ? this.General : this.Alt)?.Localize(null) ?? string.Empty;
        }
    }
}
