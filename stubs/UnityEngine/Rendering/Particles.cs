// Stand-in for Unity's ParticleSystem (stubs/UnityEngine): module settings are kept on the system (the module structs
// write through, as in Unity), Play/Stop set isPlaying, Emit adds particles that live until cleared. Nothing moves or draws.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] float m_Duration = 5f;
        [SerializeField] MinMaxCurve m_StartSpeed = 5f;
        [SerializeField] MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] bool m_EmissionEnabled = true;
        [SerializeField] float m_RateOverTime = 10f;
        [SerializeField] Burst[] m_Bursts = new Burst[0];
        [SerializeField] bool m_VelocityEnabled;
        [SerializeField] MinMaxCurve m_VelocityX, m_VelocityY, m_VelocityZ;
        [SerializeField] ParticleSystemSimulationSpace m_VelocitySpace;
        bool m_playing;
        readonly List<Particle> m_particles = new List<Particle>();

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public bool isPlaying { get { return m_playing; } }
        public bool enableEmission { get { return m_EmissionEnabled; } set { m_EmissionEnabled = value; } }
        public float emissionRate { get { return m_RateOverTime; } set { m_RateOverTime = value; } }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        /// <summary>
        /// isPlaying then stays true until Stop. Unity also ends a non-looping system by itself
        /// once its duration has passed and its particles have died, which this stub never does.
        /// </summary>
        public void Play(bool withChildren = true) { foreach (ParticleSystem ps in Systems(withChildren)) ps.m_playing = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_particles.Clear();
            }
        }
        public void Clear(bool withChildren = true) { foreach (ParticleSystem ps in Systems(withChildren)) ps.m_particles.Clear(); }

        public void Emit(int count)
        {
            // Each particle gets only the constant start lifetime and white, and its
            // remainingLifetime never counts down here. It therefore stays until Clear, a clearing
            // Stop or SetParticles removes it. Unity ages emitted particles every frame and also
            // gives them a start speed, size and position.
            for (int i = 0; i < count; i++) m_particles.Add(new Particle { remainingLifetime = m_StartLifetime.constant, color = Color.white });
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_particles.Count);
            m_particles.CopyTo(0, particles, 0, n);
            return n;
        }

        // The given particles replace the system's; those whose lifetime ran out are gone.
        public void SetParticles(Particle[] particles, int size)
        {
            m_particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++)
                if (particles[i].remainingLifetime > 0f) m_particles.Add(particles[i]);
        }

        public struct Particle
        {
            public float remainingLifetime { get; set; }
            public Color color { get; set; }
        }

        public struct Burst
        {
            public Burst(float time, short minCount, short maxCount) { this.time = time; this.minCount = minCount; this.maxCount = maxCount; }
            public float time { get; set; }
            public short minCount { get; set; }
            public short maxCount { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }
            public float duration { get { return m_system.m_Duration; } }
            public MinMaxCurve startSpeed { get { return m_system.m_StartSpeed; } set { m_system.m_StartSpeed = value; } }
            public float startLifetimeMultiplier { get { return m_system.m_StartLifetime.constant; } set { m_system.m_StartLifetime = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_system;
            internal EmissionModule(ParticleSystem system) { m_system = system; }
            public bool enabled { get { return m_system.m_EmissionEnabled; } set { m_system.m_EmissionEnabled = value; } }
            public int burstCount { get { return m_system.m_Bursts.Length; } }
            public int GetBursts(Burst[] bursts)
            {
                int n = Math.Min(bursts.Length, m_system.m_Bursts.Length);
                Array.Copy(m_system.m_Bursts, bursts, n);
                return n;
            }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem m_system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { m_system = system; }
            public bool enabled { get { return m_system.m_VelocityEnabled; } set { m_system.m_VelocityEnabled = value; } }
            public MinMaxCurve x { get { return m_system.m_VelocityX; } set { m_system.m_VelocityX = value; } }
            public MinMaxCurve y { get { return m_system.m_VelocityY; } set { m_system.m_VelocityY = value; } }
            public MinMaxCurve z { get { return m_system.m_VelocityZ; } set { m_system.m_VelocityZ = value; } }
            public ParticleSystemSimulationSpace space { get { return m_system.m_VelocitySpace; } set { m_system.m_VelocitySpace = value; } }
        }
    }
}
