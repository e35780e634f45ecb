/*
 * Turns SRT text into a SubtitlePart[] by reading one block at a time until the cursor reaches the
 * end: index number, start and end times, then text lines up to a blank line. The cursor is reset
 * on each ParseSRT call. ParseSubtitle must read fields in this order, since each helper starts
 * where the previous one stopped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SubtitltesTool
{
    public class SRTParser : SubtitlesParser {

        public override object ParseString(string text)
        {
            return ParseSRT(text);
        }

        private object ParseSRT(string text)
        {
            pointer = 0;
            List<SubtitlePart> parts = new List<SubtitlePart>();
            while(pointer < text.Length)
            {
                parts.Add(ParseSubtitle(text));
            }
            return parts.ToArray();
        }

        private SubtitlePart ParseSubtitle(string text)
        {
            // The cursor may stop inside the line break; ParseTimeValue then skips to the next
            // digit.
            int id = ParserUtils.ReadNextInt(ref text, ref pointer);

            float startTime = ParserUtils.ParseTimeValue(ref text, ref pointer);
            float endTime = ParserUtils.ParseTimeValue(ref text, ref pointer);
            string[] lines =  ParserUtils.ParseLines(ref text, ref pointer);

            return new SubtitlePart(id, startTime, endTime, lines);
        }
    }
}
