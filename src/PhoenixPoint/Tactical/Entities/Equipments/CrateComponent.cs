/*
 * Drives a crate's opening animation and its highlight. Init spawns the optional highlight prefab
 * as a child at the local origin and caches the Animator, so it must run before Open or IsOpen.
 * Open hides the highlight, sets the animator's "open" bool and marks IsOpening, which clears when
 * OnCrateOpenAnim runs or when a 10 second coroutine finishes, whichever comes first.
 */
using System.Collections;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    
    [RequireComponent(typeof(Animator))]
    public class CrateComponent : DefineableBehavior
    {
        public override void Init(BaseDef def, DefRepository repo)
        {
            base.Init(def, repo);
            if (CrateComponentDef.HighlightPrefab != null)
            {
                _highlightObj = Instantiate(CrateComponentDef.HighlightPrefab, base.transform);
                _highlightObj.transform.localPosition = Vector3.zero;
            }
            _animator = GetComponent<Animator>();
        }

        public void Open()
        {
            IsOpening = true;
            if (_highlightObj != null)
            {
                _highlightObj.SetActive(false);
            }
            _animator.SetBool("open", true);
            // The timeout clears IsOpening even if OnCrateOpenAnim never runs.
            StartCoroutine(CrateOpenTimeout());
        }

        private IEnumerator CrateOpenTimeout()
        {
            yield return new WaitForSeconds(_openTimeout);
            IsOpening = false;
            yield break;
        }

        /// <summary>
        /// Reads the animator bool that Open sets, so this is true as soon as Open is called, not
        /// when the animation finishes.
        /// </summary>
        public bool IsOpen()
        {
            return _animator.GetBool("open");
        }

        private void OnCrateOpenAnim()
        {
            IsOpening = false;
        }

        public CrateComponentDef CrateComponentDef
        {
            get
            {
                return (CrateComponentDef)this.BaseDef;
            }
        }

        public bool IsOpening { get; private set; }

        private GameObject _highlightObj;

        private Animator _animator;

        private const float _openTimeout = 10f;
    }
}
