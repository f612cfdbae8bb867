// Stand-in for the Unity engine (UnityEngine core): Random, one shared xorshift128 generator; the same seed gives
// the same sequence on every run.
using System;

namespace UnityEngine
{
    public sealed class Random
    {
        static int s_Seed;
        static uint s_X, s_Y, s_Z, s_W;

        static Random()
        {
            Seed(Environment.TickCount);
        }

        static void Seed(int seed)
        {
            s_Seed = seed;
            s_X = (uint)seed;
            s_Y = s_X * 1812433253u + 1u;
            s_Z = s_Y * 1812433253u + 1u;
            s_W = s_Z * 1812433253u + 1u;
        }

        static uint Next()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y;
            s_Y = s_Z;
            s_Z = s_W;
            s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
            return s_W;
        }

        // The seed last set; draws don't change it.
        public static int seed
        {
            get { return s_Seed; }
            set { Seed(value); }
        }

        // 0..1, both ends included.
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        // min..max, both ends included.
        public static float Range(float min, float max)
        {
            float t = value;
            return min * (1f - t) + max * t;
        }

        // min included, max excluded; with max < min the result lies in (max, min]; min == max gives min.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long span = (long)max - min;
            if (span > 0) return (int)(min + Next() % span);
            return (int)(min - Next() % (-span));
        }
    }
}
