/*
 * Turns the text of an ASS subtitle script into three results: the key/value pairs of the Script
 * Info section, the Styles format and rows, and one AssSubtitlePart per event line. ParseASS walks
 * the text from section header to section header. It hands the inherited pointer, by reference, to
 * a section reader, which moves it past that section's lines. Styles and events are each read as a
 * Format line naming the columns, then rows whose values match those names by position.
 * GetResolution needs Script Info to have been parsed first.
 */
using UnityEngine;

namespace SubtitltesTool
{
    public class AssParser : SubtitlesParser
    {
        private AssScriptInfo assScriptInfo;
        private AssStylesInfo assStyles;
        private SubtitlePart[] result;

        public AssScriptInfo AssScriptInfo { get => assScriptInfo; set => assScriptInfo = value; }
        public AssStylesInfo AssStyles { get => assStyles; set => assStyles = value; }
        public SubtitlePart[] Result { get => result; set => result = value; }

        private string[] splitter = new string[] { ", " };

        public override object ParseString(string text)
        {
            return ParseASS(text);
        }

        private object ParseASS(string text)
        {
            // pointer is the read position shared by all the section readers; the loop ends once
            // one of them moves it to or past the end of the text.
            while (pointer < text.Length)
            {
                ParserUtils.SkipTillChar(ref text, ref pointer, '[');
                //check for info type
                string info = ParserUtils.ParseLine(ref text, ref pointer);
                // A line that does not start with '[' is dropped, and the scan resumes at the next
                // '['.
                if (info[0] == '[')
                {
                    if (info.Contains("Script Info"))
                    {
                        AssScriptInfo = ParseScriptInfo(ref text, ref pointer);
                    }
                    else if (info.Contains("Styles"))
                    {
                        AssStyles = ParseStyles(ref text, ref pointer);
                    }
                    else if (info.Contains("Events"))
                    {
                        Result = ParseEvents(ref text, ref pointer).ToArray();
                    }
                    else
                    {
                        // Sections with any other name are read as key/value lines only to move
                        // the pointer past them; the result is discarded.
                        ParseScriptInfo(ref text, ref pointer);
                    }
                }
            }
            // Result keeps its previous value, null on a fresh parser, when the text has no Events
            // section.
            return Result;
        }

        private System.Collections.Generic.List<SubtitlePart> ParseEvents(ref string text, ref int pointer)
        {
            ASSFormat format = ParseAssFormat(ref text, ref pointer);
            var list = new System.Collections.Generic.List<SubtitlePart>();
            try
            {
                int lineCount = 0;
                // This loop has no exit condition of its own; it ends only when a ParserUtils call
                // throws, and the empty catch turns that into a return of the parts read so far.
                while (true)
                {
                    bool notEnough = false;
                    string prop = ParserUtils.ParseLineTillChar(ref text, ref pointer, ':', out notEnough);
                    if (!string.IsNullOrEmpty(prop))
                    {
                        // Comment lines are consumed whole and take no Id, so Ids count only the
                        // kept events: 0, 1, 2 and so on.
                        if (prop.Trim() == "Comment")
                        {
                            ParserUtils.ParseLine(ref text, ref pointer);
                            continue;
                        }
                        // The format's column count is passed so the line is cut into that many
                        // values, in Format column order.
                        string[] parameters = ParserUtils.ParseLineWithBraces(ref text, ref pointer, format.Parameters.Length);
                        SubtitlePart part = new AssSubtitlePart(parameters, format);
                        part.Id = lineCount;
                        lineCount++;
                        list.Add(part);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return list;
        }

        private AssStylesInfo ParseStyles(ref string text, ref int pointer)
        {
            AssStylesInfo stylesInfo = new AssStylesInfo();
            ASSFormat format = ParseAssFormat(ref text, ref pointer);
            stylesInfo.Format = format;
            var styles = new System.Collections.Generic.List<string[]>();
            while (true)
            {
                bool notEnough = false;
                // An empty key, such as at a blank line, ends the section.
                string prop = ParserUtils.ParseLineTillChar(ref text, ref pointer, ':', out notEnough);
                if (string.IsNullOrEmpty(prop))
                {
                    break;
                }
                string line = ParserUtils.ParseLine(ref text, ref pointer);
                // Rows split on a bare comma, while Format splits on ", "; column i of a row is
                // later found through the index of name i in Format.
                var properties = line.Split(',');
                styles.Add(properties);
            }
            stylesInfo.Styles = styles;

            return stylesInfo;
        }

        internal Vector2 GetResolution()
        {
            // Both keys must exist, or the dictionary indexer throws KeyNotFoundException;
            // float.Parse uses the current culture. PlayResX 1920 and PlayResY 1080 give (1920,
            // 1080).
            float xRes = float.Parse(assScriptInfo.Parameters["PlayResX"]);
            float yRes = float.Parse(assScriptInfo.Parameters["PlayResY"]);
            return new Vector2(xRes, yRes);
        }

        private ASSFormat ParseAssFormat(ref string text, ref int pointer)
        {
            ASSFormat format = new ASSFormat();
            ParserUtils.SkipTillChar(ref text, ref pointer, ':');
            // Steps two characters on from where SkipTillChar stops, then reads the rest of the
            // line as column names.
            pointer += 2;
            // Splitting on comma plus space turns "Name, Fontname, Fontsize" into ["Name",
            // "Fontname", "Fontsize"]; names joined by a bare comma stay one entry.
            format.Parameters = ParserUtils.ParseLine(ref text, ref pointer).Split(splitter, System.StringSplitOptions.None);

            return format;
        }

        private AssScriptInfo ParseScriptInfo(ref string text, ref int pointer)
        {
            var scriptInfo = new AssScriptInfo();
            while (true)
            {
                bool notEnough = false;
                string prop = ParserUtils.ParseLineTillChar(ref text, ref pointer, ':', out notEnough);
                if (string.IsNullOrEmpty(prop))
                {
                    break;
                }
                else if (prop[0] == ';')
                {
                    // Keys starting with ';' are comment lines and are never stored; the rest of
                    // such a line is skipped only when notEnough comes back false.
                    if (!notEnough)
                    {
                        ParserUtils.SkipTillNewLine(ref text, ref pointer);
                    }
                    continue;
                }
                string line = ParserUtils.ParseLine(ref text, ref pointer);
                // Dictionary.Add throws ArgumentException if a key repeats within the section.
                scriptInfo.Parameters.Add(prop, line);
            }
            return scriptInfo;
        }


        private AssSubtitlePart ParseSubtitle(string text)
        {
            return null;
        }
    }
}
