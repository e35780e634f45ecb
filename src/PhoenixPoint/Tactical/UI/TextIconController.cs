/*
 * Replaces a placeholder string in a localized Text with blank spaces and places an icon prefab
 * over those spaces. The Localize event only sets a flag; the next Update does the work once,
 * rewriting the text, spawning the icon as a child, and sizing it from the text generator's
 * character quads.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.UI
{
    [System.Serializable()]
    public class TextIconController : MonoBehaviour
    {
        public string StringToReplace;

        public GameObject IconToPlace;

        private GameObject _iconPlaced;

        private bool _hasChanges;

        /// <summary>
        /// Character index where the placeholder started; -1 until one has been found, and kept
        /// across later changes when no new placeholder turns up.
        /// </summary>
        private int _iconAtCharIndex = -1;

        private void Awake()
        {
            this.GetComponent<Localize>().LocalizeEvent.AddListener(new UnityAction(this.OnLocalize));
        }

        /// <summary>
        /// The flag is cleared after handling, so the replacement runs at most once per frame
        /// however many localize events fire.
        /// </summary>
        private void Update()
        {
            if (this._hasChanges)
            {
                this.OnChange();
                this._hasChanges = false;
            }
        }

        private void OnLocalize()
        {
            this._hasChanges = true;
        }

        private void OnChange()
        {
            var textComp = this.GetComponent<Text>();
            ReplaceStringPlacePrefab(textComp);
            PositionPrefab(textComp);
        }

        /// <summary>
        /// For example the text "Press [X] now" with StringToReplace "[X]" finds index 6 and
        /// becomes "Press    now", with the three spaces taking the icon's place. Any earlier icon
        /// is destroyed before a new one is spawned.
        /// </summary>
        private void ReplaceStringPlacePrefab(Text textComp)
        {
            var textToTranslate = textComp.text;

            var charIndex = textToTranslate.IndexOf(StringToReplace);

            if (charIndex < 0)
            {
                return;
            }

            _iconAtCharIndex = charIndex;

            var left = textToTranslate.Substring(0, _iconAtCharIndex);
            var right = textToTranslate.Substring(_iconAtCharIndex + StringToReplace.Length);

            var newStr = left + "   " + right;
            textComp.text = newStr;

            if (_iconPlaced != null)
            {
                Object.Destroy(_iconPlaced);
            }

            _iconPlaced = Instantiate(IconToPlace);
            _iconPlaced.transform.SetParent(gameObject.transform);
        }

        /// <summary>
        /// Runs even when no placeholder was found, in which case an earlier index moves the
        /// existing icon. The box spans the quads of the first and third spaces; its centre becomes
        /// the icon position and its half-size the icon scale.
        /// </summary>
        private void PositionPrefab(Text textComp)
        {
            var textToTranslate = textComp.text;

            if (_iconAtCharIndex < 0 || _iconAtCharIndex >= textToTranslate.Length)
            {
                return;
            }

            var bounds = new Bounds(ScalePoint(textComp.cachedTextGenerator.verts[_iconAtCharIndex * 4].position, transform.lossyScale), Vector3.zero);
            GetCharParams(textComp, _iconAtCharIndex, ref bounds);
            // third char is the clear one
            GetCharParams(textComp, _iconAtCharIndex + 2, ref bounds);

            _iconPlaced.transform.localPosition = bounds.center;
            _iconPlaced.transform.localScale = bounds.extents;
        }

        /// <summary>
        /// Each character has four vertices in the generator's list, so character n starts at
        /// vertex n * 4.
        /// </summary>
        private void GetCharParams(Text textComp, int index, ref Bounds bounds)
        {
            var scale = transform.lossyScale;
            var text = textComp.text;

            var textGenerator = textComp.cachedTextGenerator;

            var idx = index * 4;

            bounds.Encapsulate(ScalePoint(textGenerator.verts[idx].position, scale));
            bounds.Encapsulate(ScalePoint(textGenerator.verts[idx + 1].position, scale));
            bounds.Encapsulate(ScalePoint(textGenerator.verts[idx + 2].position, scale));
            bounds.Encapsulate(ScalePoint(textGenerator.verts[idx + 3].position, scale));
        }

        private Vector3 ScalePoint(Vector3 point, Vector3 scale)
        {
            Vector3 result = point;

            result.x = result.x / scale.x;
            result.y = result.y / scale.y;
            result.z = result.z / scale.z;

            return result;
        }
    }
}
