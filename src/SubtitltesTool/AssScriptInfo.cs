/*
 * Holds a script's Script Info settings as a string-to-string dictionary, created empty so the
 * parser can add keys straight away.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SubtitltesTool
{
    public class AssScriptInfo : MonoBehaviour
    {
        private Dictionary<string, string> parameters;

        public Dictionary<string, string> Parameters { get => parameters; set => parameters = value; }

        public AssScriptInfo()
        {
            parameters = new Dictionary<string, string>();
        }
    }
}
