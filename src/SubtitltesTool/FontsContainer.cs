/*
 * An asset listing fonts; GetFontByName returns the first font whose fontNames contain the name,
 * or null if none does.
 */
using System.Linq;
using UnityEngine;

namespace SubtitltesTool
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "FontsContainer", menuName = "Subtitles/FontsContainer")]
    public class FontsContainer : ScriptableObject
    {
        [SerializeField]
        Font[] fonts;

        public Font GetFontByName(string name)
        {
            return fonts.Where(f => f.fontNames.Contains(name)).FirstOrDefault();
        }  
     
    }
}
