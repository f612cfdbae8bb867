/*
 * Pulls nearby particles of a particle system toward a magnet transform after a delay. Update
 * starts the ParticleWait coroutine once while TimeUntilPull is positive. When the wait ends, the
 * coroutine sets TimeUntilPull to zero. From then on every Update calls ParticlePull, which moves
 * particles within PullDistance toward the magnet and ends those that get close.
 */
using System.Collections;
using UnityEngine;

public class ParticleAttractTimed: MonoBehaviour{

    public Transform MagnetPoint;
    public int TimeUntilPull;
    public float PullDistance = 200;
    public ParticleSystem particles;
    /// <summary>
    /// Set inside the coroutine before its first yield, which runs during StartCoroutine, so the
    /// next Update already sees it and does not start a second wait.
    /// </summary>
    bool waitCalled;


    IEnumerator ParticleWait()
    {
        waitCalled = true;
        yield return new WaitForSeconds(TimeUntilPull);
        TimeUntilPull = 0;
        Debug.Log("TimeUntilPull set to 0");
    }

    void ParticlePull()
    {

        if (!particles)
        {
            return;
        }

        // Compares squared lengths to skip a square root; the default 200 gives a threshold of
        // 40000.
        float PullDistanceSqd = PullDistance * PullDistance;
        ParticleSystem.Particle[] attractedParticles = new ParticleSystem.Particle[particles.particleCount + 1];
        int len = particles.GetParticles(attractedParticles);



        for (int index = 0; index < len; index++)
        {
            Vector3 Direction = MagnetPoint.localPosition - attractedParticles[index].position;
            float dist = Direction.sqrMagnitude;
            
            if (dist <= PullDistanceSqd)
            {
                // The blend factor is SmoothStep(0, 2, deltaTime / 0.1). At 60 fps that closes
                // about 0.148 of the remaining gap per frame. Once a frame lasts 0.05 s or more
                // the factor reaches 1, Lerp clamps it, and the particle jumps straight onto the
                // magnet.
                attractedParticles[index].position = Vector3.Lerp(attractedParticles[index].position, MagnetPoint.localPosition,
                    Mathf.SmoothStep(0, 2, Time.deltaTime / 0.1f));

                if ((attractedParticles[index].position - MagnetPoint.localPosition).magnitude <= 30)
                {
                    // Particles within 30 units of the magnet after the move get zero lifetime,
                    // which ends them.
                    attractedParticles[index].lifetime = 0;
                }

            }  

        }

        // GetParticles fills a copy of the particle structs, so the moves only take effect when
        // they are written back here.
        particles.SetParticles(attractedParticles, len);


      
    }

    // Use this for initialization
    void Start () {
        Debug.Log("Time until pull equals " + TimeUntilPull);
    }
	
	// Update is called once per frame
	void Update () {
        // A negative TimeUntilPull matches neither branch. While the wait runs (positive time with
        // waitCalled set), nothing happens either.
        if (TimeUntilPull > 0 && waitCalled == false)
        {
            Debug.Log("Coroutine called");
            StartCoroutine(ParticleWait());
        }
        else if(TimeUntilPull == 0)
        {
            ParticlePull();
        }
	}
}
