// Stand-in of the Unity engine's ParticleSystem: keeps its main settings and whether it plays; no particle is simulated, so none is alive.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool _playing;
        private bool _paused;

        public MainModule main { get; } = new MainModule();
        public int particleCount => 0;
        public bool isPlaying => _playing && !_paused;

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            _playing = true;
            _paused = false;
            if (withChildren) ForChildren(p => p.Play(false));
        }

        public void Pause(bool withChildren)
        {
            _paused = true;
            if (withChildren) ForChildren(p => p.Pause(false));
        }

        private void ForChildren(System.Action<ParticleSystem> action)
        {
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
            {
                if (child != this) action(child);
            }
        }

        /// <summary>The main settings; a class here, so a copy of the module changes the system as in the engine.</summary>
        public class MainModule
        {
            public float duration { get; set; } = 5f;
        }
    }
}
