// Stand-in for the Unity engine (UnityEngine core): ParticleSystem (legacy 5.x members), a holder of play state and
// of the particles handed to it; nothing is emitted or simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public float lifetime { get; set; }
        }

        readonly List<Particle> m_Particles = new List<Particle>();
        bool m_Woken;
        bool m_Playing;
        bool m_Paused;

        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; } = true;
        public bool enableEmission { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public float duration { get; internal set; } = 5f;

        // A system that plays on awake is playing until told otherwise.
        void Wake()
        {
            if (m_Woken) return;
            m_Woken = true;
            if (playOnAwake && gameObject.activeInHierarchy) m_Playing = true;
        }

        public bool isPlaying { get { Wake(); return m_Playing; } }
        public bool isPaused { get { Wake(); return m_Paused; } }

        public int particleCount { get { return m_Particles.Count; } }

        // The system and the particle systems below it, which play, stop, pause and clear with it.
        IEnumerable<ParticleSystem> Family()
        {
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play()
        {
            foreach (ParticleSystem ps in Family())
            {
                ps.m_Woken = true;
                ps.m_Playing = true;
                ps.m_Paused = false;
            }
        }

        // Stopping ends emission; particles already out stay until they die or are cleared.
        public void Stop()
        {
            foreach (ParticleSystem ps in Family())
            {
                ps.m_Woken = true;
                ps.m_Playing = false;
                ps.m_Paused = false;
            }
        }

        public void Pause()
        {
            foreach (ParticleSystem ps in Family())
            {
                ps.m_Woken = true;
                ps.m_Playing = false;
                ps.m_Paused = true;
            }
        }

        public void Clear()
        {
            foreach (ParticleSystem ps in Family()) ps.m_Particles.Clear();
        }

        // Copies the live particles into the array; returns how many were copied.
        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        // Replaces the live particles with the first size ones; those with no lifetime left die.
        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++)
                if (particles[i].lifetime > 0f) m_Particles.Add(particles[i]);
        }
    }
}
