/*
 * One timed subtitle entry: an id, start and end times (seconds, as ParseTimeValue returns for
 * SRT) and its text lines. Members are virtual so subclasses can change storage or accessors.
 */
using System.Text;
using UnityEngine;

namespace SubtitltesTool
{
    public class SubtitlePart
    {

        protected int id;
        protected float startTime;
        protected float endTime;
        protected string[] lines;

        public SubtitlePart(int id, float startTime, float endTime, string[] lines)
        {
            this.id = id;
            this.startTime = startTime;
            this.endTime = endTime;
            this.lines = lines;
        }

        public int Id { get => id; set => id = value; }

        /// <summary>
        /// Joins lines with single LFs and no trailing break; ["a","b"] gives "a\nb" and an empty
        /// array gives "".
        /// </summary>
        public virtual string GetLinesAsOne()
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                stringBuilder.Append(lines[i]);
                if (i < lines.Length - 1)
                    stringBuilder.Append('\n');
            }
            return stringBuilder.ToString();
        }

        public virtual float StartTime { get => startTime; set => startTime = value; }
        public virtual float EndTime { get => endTime; set => endTime = value; }
        public virtual string[] Lines { get => lines; set => lines = value; }
    }
}
