// Stand-in of the Unity engine's Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                OnEnabledChanged();
            }
        }

        public bool isActiveAndEnabled => enabledFlag && gameObject != null && gameObject.activeInHierarchy;

        internal void SetEnabledSilently(bool value) => enabledFlag = value;

        internal virtual void OnEnabledChanged()
        {
        }
    }
}
