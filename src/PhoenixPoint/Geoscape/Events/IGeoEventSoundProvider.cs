/*
 * Exposes a Wwise voiceover event for a geoscape event.
 */
namespace PhoenixPoint.Geoscape.Events {
   public interface IGeoEventSoundProvider {
      AK.Wwise.Event VoiceoverAudioEvent {
         get;
      }
   }
}
