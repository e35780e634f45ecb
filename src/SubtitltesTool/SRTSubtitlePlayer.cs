/*
 * SubtitlePlayer subtype with no added members, used by ShowSRTSubtitles.
 */
using UnityEngine;

namespace SubtitltesTool
{
    public class SRTSubtitlePlayer : SubtitlePlayer {
    }
}
