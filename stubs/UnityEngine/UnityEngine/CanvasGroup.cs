// Stand-in of the Unity engine's CanvasGroup: keeps the alpha and the interactable and raycast flags of a UI
// subtree; Selectable reads them.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;

        public float alpha
        {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }
}
