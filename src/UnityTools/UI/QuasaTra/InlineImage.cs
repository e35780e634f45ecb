/*
 * Serializable text token mapped to a Sprite; LineGroup sizes its width as text height times
 * AspectRatio.
 */
using System;
using UnityEngine;

namespace UnityTools.UI.QuasaTra
{
    [Serializable]
    public class InlineImage
    {
        public string Name;
        public Sprite Sprite;
        public float AspectRatio = 1;
    }
}
