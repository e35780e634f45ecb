using System.Collections;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    
    // Token: 0x020003FB RID: 1019
    [RequireComponent(typeof(Animator))]
    public class CrateComponent : DefineableBehavior
    {
        // Token: 0x06001726 RID: 5926 RVA: 0x0001BFF0 File Offset: 0x0001A1F0
        public override void Init(BaseDef def, DefRepository repo)
        {
            base.Init(def, repo);
            if (CrateComponentDef.HighlightPrefab != null)
            {
                // The highlight instance is placed at the crate's origin and hidden once the crate
                // opens.
                _highlightObj = Instantiate(CrateComponentDef.HighlightPrefab, base.transform);
                _highlightObj.transform.localPosition = Vector3.zero;
            }
            _animator = GetComponent<Animator>();
        }

        // Token: 0x06001727 RID: 5927 RVA: 0x0001C02E File Offset: 0x0001A22E
        public void Open()
        {
            // IsOpening ends on whichever comes first: the animation event or the 10 second
            // timeout, so a missing event cannot leave it stuck.
            IsOpening = true;
            if (_highlightObj != null)
            {
                _highlightObj.SetActive(false);
            }
            _animator.SetBool("open", true);
            StartCoroutine(CrateOpenTimeout());
        }

        // Token: 0x06001728 RID: 5928 RVA: 0x0001C06E File Offset: 0x0001A26E
        private IEnumerator CrateOpenTimeout()
        {
            yield return new WaitForSeconds(_openTimeout);
            IsOpening = false;
            yield break;
        }

        // Token: 0x06001729 RID: 5929 RVA: 0x0001C07D File Offset: 0x0001A27D
        public bool IsOpen()
        {
            // Open state is read back from the animator's "open" flag, which Open sets and nothing
            // shown clears.
            return _animator.GetBool("open");
        }

        // Token: 0x0600172A RID: 5930 RVA: 0x0001C08F File Offset: 0x0001A28F
        private void OnCrateOpenAnim()
        {
            // Called by name from an animation event; the name must match the event on the clip.
            IsOpening = false;
        }

        // Token: 0x1700053C RID: 1340
        // (get) Token: 0x0600172C RID: 5932 RVA: 0x0001C0A9 File Offset: 0x0001A2A9
        public CrateComponentDef CrateComponentDef
        {
            get
            {
                return (CrateComponentDef)this.BaseDef;
            }
        }

        // Token: 0x1700053D RID: 1341
        // (get) Token: 0x0600172D RID: 5933 RVA: 0x0001C0B6 File Offset: 0x0001A2B6
        // (set) Token: 0x0600172E RID: 5934 RVA: 0x0001C0BE File Offset: 0x0001A2BE
        public bool IsOpening { get; private set; }

        // Token: 0x04001626 RID: 5670
        private GameObject _highlightObj;

        // Token: 0x04001627 RID: 5671
        private Animator _animator;

        // Token: 0x04001628 RID: 5672
        private const float _openTimeout = 10f;
    }
}
