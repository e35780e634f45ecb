using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace SubtitltesTool
{
    /// <summary>
    /// Plays ASS scripts, turning each event's override tags into rich text every frame.
    /// </summary>
    public class AssSubtitlePlayer : SubtitlePlayer
    {
        char[] separators = new char[] { '{', '}' };
       
        internal Vector2 GetResolution()
        {
            return (parser as AssParser).GetResolution();
        }

        internal void ExecuteCommands(AssSubtitlePartView partView, AssSubtitlePart assSubtitlePart, float existingTime)
        {
            // ASS escapes \n, \N and \h become a newline and a space before braces split text from tag
            // blocks.
            string[] chunks = assSubtitlePart.GetLinesAsOne().Replace("\\n", "\n").Replace("\\N", "\n")
                .Replace("\\h", " ").Split(separators);
            StringBuilder result = new StringBuilder("");
            var tags = new Stack<string>();
            for (int i = 0; i < chunks.Length; i++)
            {
                string currentChunk = chunks[i];
                if (string.IsNullOrEmpty(currentChunk))
                    continue;
                // Chunk order alternates text and tag blocks; a block starting with "*\" is
                // treated as tags too. A lone "*" chunk is kept as text.
                if (currentChunk[0] == '\\' || (currentChunk[0] == '*' && currentChunk.Length > 1 && currentChunk[1] == '\\'))
                {
                    var commands = ParserUtils.SplitAssCommandsWithBracers(ref currentChunk);
                    foreach (string command in commands)
                    {
                        partView.Execute(existingTime, command, ref result, ref tags);
                    }
                }
                else
                {
                    result.Append(currentChunk);
                }
            }
            // Closing every tag still open keeps the rich text balanced.
            while (tags.Count > 0)
            {
                result.Append(tags.Pop());
            }   
            partView.SetText(result.ToString());
        }

        public override void Awake()
        {
            Parser = new AssParser();
            ParseFile();
        }
    }
}
