/*
 * Opening and closing token strings for one markup kind, stored exactly as given to the
 * constructor.
 */
using UnityEngine;

namespace UnityTools.UI.QuasaTra
{
    public class TextMarkup
    {
        public string Start;
        public string End;

        public TextMarkup(string s, string e)
        {
            Start = s;
            End = e;
        }
    }
}
