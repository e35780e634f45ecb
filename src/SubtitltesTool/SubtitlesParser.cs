/*
 * Base parser: ParseFile hands the asset's text to ParseString, which returns null here and is
 * overridden by subclasses.
 */
using UnityEngine;

namespace SubtitltesTool
{
    public class SubtitlesParser {
        /// <summary>
        /// Read position shared by a subclass's parse steps.
        /// </summary>
        protected int pointer = 0;
        public virtual object ParseFile(TextAsset textAsset)
        {
            return ParseString(textAsset.text);
        }

        public virtual object ParseString(string text)
        {
            return null;
        }
    }
}
