using UnityEngine;
using System;

namespace dradelin.Engine.PCG
{
    /// <summary>
    /// Random number generator with repeatable results from a seed.
    /// This should be used anywhere possible to make things repeatable and more debuggable.
    /// </summary>
    public class RNG
    {
        /// <summary>
        /// Counts every draw from every instance; RandomRange adds its own count on top of
        /// RandomValue's, so one ranged call counts twice.
        /// </summary>
        static protected int ms_callCount = 0;
        public static int RandomCallCount { get { return ms_callCount; } }
        static protected int ms_seed = 0;
        public static int Seed { get { return ms_seed; } }
        /// <summary>
        /// One table shared by all instances, so every RNG draws from the values made for the first
        /// seed until Reset is called.
        /// </summary>
        static protected float[] ms_rndValues = null;
        protected int m_seed;
        protected int m_size;
        protected int m_rndIndex = 0;

        #region Constructor
        /// <summary>
        /// Initialize an RNG instance
        /// </summary>
        /// <param name="seed">The seed you wish to use for all random runs</param>
        /// <param name="size">
        /// The fixed size of the random number table.  
        /// The bigger this is, the larger period you will get with the rng.  
        /// Default is 1024.
        /// </param>
        public RNG(int seed, int size = 1024)
        {
            m_seed = seed;
            if (ms_rndValues == null)
                Init(m_seed, size);
            // Only logs the mismatch; this instance still reads the table built from the earlier
            // seed.
            if (ms_seed != seed)
                Debug.LogError("Random values for the RNG already generated with another seed.");

            // Each instance starts its own cursor at zero, so two instances with the same seed
            // yield the same sequence.
            m_rndIndex = 0;
        }
        #endregion

        /// <summary>
        /// Must be called before a new seed can take effect, since Init refuses to rebuild an
        /// existing table.
        /// </summary>
        public static void Reset()
        {
            ms_callCount = 0;
            ms_seed = 0;
            ms_rndValues = null;
        }

        public static bool IsInit()
        {
            return ms_rndValues != null;
        }

        public static void Init(int seed, int size = 1024)
        {
            if(IsInit())
            {
                Debug.LogError("Random values for the RNG already initialized with another seed, .");
                return;
            }

            ms_callCount = 0;
            ms_seed = seed;
            // Never fewer than 128 entries, whatever size is asked for.
            ms_rndValues = new float[Mathf.Max(128, size)];
            // Reseeds the global Unity generator too, which changes what other callers of
            // UnityEngine.Random get.
            UnityEngine.Random.seed = seed;
            for (int i = 0; i < ms_rndValues.Length; i++)
                ms_rndValues[i] = UnityEngine.Random.value;
        }

        /// <summary>
        /// Pre-increment means the first value returned is entry 1, and entry 0 is only reached
        /// after wrapping; with 1024 entries the sequence repeats every 1024 draws.
        /// </summary>
        public float RandomValue { get { ms_callCount++; return ms_rndValues[++m_rndIndex % ms_rndValues.Length]; } }

        public float RandomRange(float min, float max)
        {
            ms_callCount++;
            // Clamps to the larger bound, so swapped bounds still give a value no greater than
            // max(min, max).
            return Mathf.Min(Mathf.Max(min, max), RandomValue * (max - min) + min);
        }

        public int RandomRange(int min, int max)
        {
            ms_callCount++;
            // Upper bound is exclusive: for (0, 10) the cast gives 0..9, and the clamp keeps the
            // result at most 9.
            return Mathf.Min(Mathf.Max(min, max - 1), (int)(RandomValue * (max - min)) + min);
        }
    }
}
