/*
 * Wraps one event line: its raw values in Format column order, plus the Format used to find a
 * column by name. When the part is built from parsed values, times and lines start empty. They are
 * filled on first read from the Start, End and Text columns.
 */
namespace SubtitltesTool
{
    public class AssSubtitlePart : SubtitlePart
    {
        private string[] parameters;
        private ASSFormat format;

        private ASSFormat eventsFormat;

        private string[] Parameters { get => parameters; set => parameters = value; }
        public ASSFormat Format { get => format; set => format = value; }

        public AssSubtitlePart(int id, float startTime, float endTime, string[] lines, string[] parameters, ASSFormat format)
            : base(id, startTime, endTime, lines)
        {
            Parameters = parameters;
            Format = format;
        }

        public AssSubtitlePart(string[] parameters, ASSFormat eventsFormat) : base(0, 0, 0, null)
        {
            this.parameters = parameters;
            Format = eventsFormat;
        }

        public string GetParamByName(string paramName)
        {
            // The column index is looked up by name on every call; nothing is cached.
            return parameters[Format.GetIdByParam(paramName)];
        }

        public override string GetLinesAsOne()
        {
            return GetParamByName("Text");
        }

        public override float StartTime
        {
            get
            {
                // 0 marks a time not yet parsed, so an event that really starts at 0 is parsed
                // again on every read and gets 0 again.
                if(startTime == 0)
                {
                    string time = GetParamByName("Start");
                    int pointer = 0;
                    // The parsed value goes into the base field, so the base getter returns it
                    // from now on.
                    startTime = ParserUtils.ParseTimeValue(ref time, ref pointer, 0.01f);
                }
                return base.StartTime;
            }

            set => base.StartTime = value;
        }

        public override float EndTime
        {
            get
            {
                if (endTime == 0)
                {
                    string time = GetParamByName("End");
                    int pointer = 0;
                    endTime = ParserUtils.ParseTimeValue(ref time, ref pointer, 0.01f);
                }
                return base.EndTime;
            }

            set => base.EndTime = value;
        }

        public override string[] Lines 
        { 
            get 
            {
                // Without stored lines, the raw Text value, tags and escapes included, is returned
                // as a new single-element array on each read.
                if(lines == null)
                    return new string[] { GetParamByName("Text") };
                return base.Lines;
            }
            set => base.Lines = value; 
        }
    }
}
