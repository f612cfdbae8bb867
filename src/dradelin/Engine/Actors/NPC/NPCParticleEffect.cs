/*
 * Drives two particle indicators on an NPC and can fade their materials' emission color over time.
 * OnChasing starts the exclamation indicator, and OnSuspicious or OnSeeking starts the question
 * indicator. Each state callback first calls DisableInteroAndExclam, which stops the tracked
 * coroutines, stops and clears both systems and restores their colors, so only one indicator plays
 * at a time. A pause coroutine plays its system for 1.5 seconds, freezes it, and may then start
 * ChangeColor, whose handle is kept in m_colorCoroutine so the next reset can stop it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Engine.Actors.NPC
{
    [AddComponentMenu("evlaVex/Actors/NPC/NPCParticleEffect")]
    public class NPCParticleEffect : MonoBehaviour
    {
        /// <summary>
        /// ChangeColor keeps looping while the particle start color's green channel is below this
        /// value.
        /// </summary>
        protected const float colorThreshold = 150f;

        public ParticleSystem exclamParticle;
        public ParticleSystem interoParticle;
        public Color baseColor;
        public Color startColor;
        public Color endColor;

        protected NPCAI                 npcAI;
        protected dradelin.Game.AI.NPC.NPCScannerAI npcScannerAI;
        /// <summary>
        /// Per-renderer material instances taken in Start through Renderer.material, so emission
        /// color changes affect only this NPC's particles.
        /// </summary>
        protected Material              m_exclamMaterial;
        protected Material              m_interoMaterial;

        /// <summary>
        /// Handle of the running pause coroutine; DisableInteroAndExclam stops it and sets it to
        /// null.
        /// </summary>
        protected Coroutine       m_currentCoroutine;
        /// <summary>
        /// Handle of the running ChangeColor coroutine, started from a pause coroutine and stopped
        /// the same way.
        /// </summary>
        protected Coroutine       m_colorCoroutine; 

        protected void Start()
        {
            npcAI = GetComponent<NPCAI>();
            npcScannerAI = GetComponent<dradelin.Game.AI.NPC.NPCScannerAI>();

            if (interoParticle.transform.GetComponent<Renderer>() != null)
            {
                m_interoMaterial = interoParticle.transform.GetComponent<Renderer>().material;
            }

            if (exclamParticle.transform.GetComponent<Renderer>() != null)
            {
                m_exclamMaterial = exclamParticle.transform.GetComponent<Renderer>().material;
            }

            // Error checking.
            if (exclamParticle == null || interoParticle == null) return;
            {
                // Disables the particles to loop and start on awake.
                exclamParticle.loop = false;
                interoParticle.loop = false;
                exclamParticle.playOnAwake = false;
                interoParticle.playOnAwake = false;
                exclamParticle.enableEmission = false;
                interoParticle.enableEmission = false;
                // Overwrites the inspector value with the exclamation system's own start color,
                // which DisableInteroAndExclam restores to both systems.
                baseColor = exclamParticle.startColor;
            }
        }

        void OnDisable()
        {
            // Stops the coroutines and clears both indicators so nothing keeps running or stays
            // visible while the component is disabled.
            DisableInteroAndExclam();
        }


       protected void Update()
        {
        }

        public void OnChasing()
        {
            // Stops every coroutine on this component, including any not held in the two handles,
            // before the reset.
            StopAllCoroutines();
            DisableInteroAndExclam();
            // A zero duration plays and freezes the exclamation indicator without starting a color
            // fade.
            m_currentCoroutine = StartCoroutine(ExclamPauseCoroutine(0f));
        }

        public void OnPatrolling()
        {
           DisableInteroAndExclam();
        }

        public void OnCheking()
        {
        }

        public void OnSuspicious()
        {
            DisableInteroAndExclam();
            m_currentCoroutine = StartCoroutine(InteroPauseCoroutine(0f) );
        }

        public void OnAiming()
        {
            DisableInteroAndExclam();
        }

        public void OnEscorting()
        {
            DisableInteroAndExclam();
        }

        public void OnSeeking(float seekDuration)
        {
            DisableInteroAndExclam();
            // Only a positive seek time shows the indicator, and the same value becomes the fade
            // length in ChangeColor.
            if (seekDuration > 0f)
            {
              m_currentCoroutine = StartCoroutine(InteroPauseCoroutine(seekDuration));
            }
        }

        protected void DisableInteroAndExclam()
        {
            if( m_colorCoroutine != null )
            {
                StopCoroutine(m_colorCoroutine);
                m_colorCoroutine = null;
            }

            if (m_currentCoroutine != null)
            {
                StopCoroutine(m_currentCoroutine);
                m_currentCoroutine = null;
            }
          
            if (exclamParticle != null)
            {
                if (exclamParticle.isPlaying || exclamParticle.isPaused)
                {
                    exclamParticle.Stop();
                }
                exclamParticle.Clear();
                exclamParticle.startColor = baseColor;
                exclamParticle.enableEmission = false;

                if( m_exclamMaterial != null )
                  m_exclamMaterial.SetColor("_EmisColor", startColor );
            }

            if (interoParticle != null)
            {
                if (interoParticle.isPlaying || interoParticle.isPaused)
                {
                    interoParticle.Stop();
                }
                interoParticle.Clear();
                interoParticle.startColor = baseColor;
                interoParticle.enableEmission = false;

                if( m_interoMaterial != null )
                  m_interoMaterial.SetColor("_EmisColor", startColor );
            }
        }

        /// <summary>
        /// Clears leftovers, plays once, and after 1.5 seconds pauses the system so its particles
        /// stay frozen on screen; the pause is skipped if emission was turned off in the meantime.
        /// </summary>
        protected System.Collections.IEnumerator InteroPauseCoroutine( float duration )
        {
            interoParticle.Clear();
            interoParticle.enableEmission = true;
            interoParticle.loop = false;
            interoParticle.Play();
            yield return new WaitForSeconds(1.5f);
            if( interoParticle.enableEmission )
            {
              interoParticle.Pause();
            }

            if( duration > 0 )
            {
              m_colorCoroutine = StartCoroutine( ChangeColor( interoParticle, duration) );
            }
        }

        protected System.Collections.IEnumerator ExclamPauseCoroutine(float duration)
        {
            exclamParticle.Clear();
            exclamParticle.enableEmission = true;
            exclamParticle.loop = false;
            exclamParticle.Play();
            yield return new WaitForSeconds(1.5f);
            if (exclamParticle.enableEmission)
            {
              exclamParticle.Pause();
            }

            if (duration > 0)
            {
              m_colorCoroutine = StartCoroutine(ChangeColor( exclamParticle, duration));
            }
        }

        /// <summary>
        /// Each frame it lerps both materials' emission color from startColor toward endColor. t
        /// grows by deltaTime/duration and Lerp clamps it at 1, so the color reaches endColor after
        /// duration seconds and then holds. For example, a duration of 4 at 60 frames per second
        /// adds about 0.0042 per frame and reaches the midpoint after 2 seconds. The coroutine is
        /// stopped by DisableInteroAndExclam.
        /// </summary>
        protected System.Collections.IEnumerator ChangeColor( ParticleSystem particle, float duration )
        {
            float t = 0f;

            while( particle.startColor.g < colorThreshold )
            {
                Color ownColor = Color.Lerp(startColor, endColor, t); 

                if( duration > 0 )
                {
                  t += Time.deltaTime/duration;
                }
                else
                {
                  // Without a positive duration, t stays at zero and the color holds at
                  // startColor.
                  ownColor = startColor;
                }

                m_interoMaterial.SetColor("_EmisColor", ownColor) ;
                m_exclamMaterial.SetColor("_EmisColor", ownColor) ;
                yield return null;
            }
        }
    }
}
