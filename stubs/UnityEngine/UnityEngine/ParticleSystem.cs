// Stand-in of the Unity engine's ParticleSystem: keeps its main settings and whether it plays; no particle is simulated, so none is alive.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private readonly MainModule _main = new MainModule();
        private bool _playing;
        private bool _paused;

        public MainModule main => _main;
        public int particleCount => 0;
        public bool isPlaying => _playing && !_paused;
        public bool isPaused => _paused;
        public bool isStopped => !_playing;
        public bool isEmitting => isPlaying;
        public float time { get; set; }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            _playing = true;
            _paused = false;
            ForChildren(withChildren, p => p.Play(false));
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            _paused = true;
            ForChildren(withChildren, p => p.Pause(false));
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            _playing = false;
            _paused = false;
            ForChildren(withChildren, p => p.Stop(false, stopBehavior));
        }

        public void Clear(bool withChildren = true) { }

        public void Simulate(float t, bool withChildren = true, bool restart = true) => time = restart ? t : time + t;

        public void Emit(int count) { }

        public bool IsAlive(bool withChildren = true) => isPlaying;

        private void ForChildren(bool withChildren, System.Action<ParticleSystem> action)
        {
            if (!withChildren) return;
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
            {
                if (child != this) action(child);
            }
        }

        /// <summary>The main settings; a class here, so a copy of the module changes the system as in the engine.</summary>
        public class MainModule
        {
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public float simulationSpeed { get; set; } = 1f;
            public int maxParticles { get; set; } = 1000;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxCurve startDelay { get; set; }
            public MinMaxGradient startColor { get; set; } = Color.white;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public ParticleSystemScalingMode scalingMode { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
                constantMin = constant;
                constantMax = constant;
            }

            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy,
        Local,
        Shape
    }
}
