// Stand-in for UnityEngine.ParticleSystem (Unity engine): play and life state over game time and a particle buffer; nothing is simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float duration = 5f, lifetime = 5f;
        [System.NonSerialized] float started = -1f, stopped = -1f;
        bool loop = true;
        int maxParticles = 1000;
        MinMaxGradient startColor = Color.white;
        [System.NonSerialized] Particle[] particles = new Particle[0];

        public MainModule main => new MainModule(this);

        public bool isPlaying => started >= 0f && stopped < 0f && (loop || Time.time - started < duration);
        // Alive while emitting, and for one particle lifetime after emission ends.
        public bool IsAlive()
        {
            // Only this system is checked, while Unity's IsAlive() also counts the child particle
            // systems.
            if (started < 0f) return false;
            if (stopped >= 0f) return Time.time < stopped + lifetime;
            return loop || Time.time < started + duration + lifetime;
        }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) { p.started = Time.time; p.stopped = -1f; }
        }
        public void Stop()
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p.isPlaying) p.stopped = Time.time;
        }

        /// <summary>
        /// Every system starts playing on wake here; Unity does so only when Play On Awake is set.
        /// </summary>
        internal override void Wake() { Play(false); }

        public int GetParticles(Particle[] buffer)
        {
            int n = System.Math.Min(buffer.Length, particles.Length);
            System.Array.Copy(particles, buffer, n);
            return n;
        }
        public void SetParticles(Particle[] buffer, int size)
        {
            particles = new Particle[size];
            System.Array.Copy(buffer, particles, size);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // Like Unity's modules, a view onto the system: setting a property on a copy changes the system.
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
            public float duration { get => system.duration; set => system.duration = value; }
            public float startLifetime { get => system.lifetime; set => system.lifetime = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
        }
    }
}
