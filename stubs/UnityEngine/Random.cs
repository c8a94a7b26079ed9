// Plain stand-in for the Unity engine (not the engine itself): a seeded, repeatable Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static int m_Seed;

        static Random() { InitState(12345); }

        /// <summary>Setting the seed restarts the sequence: the same seed gives the same numbers.</summary>
        public static int seed
        {
            get { return m_Seed; }
            set { InitState(value); }
        }

        public static void InitState(int seed)
        {
            m_Seed = seed;
            uint x = (uint)seed;
            s0 = x = x * 1812433253u + 1u;
            s1 = x = x * 1812433253u + 1u;
            s2 = x = x * 1812433253u + 1u;
            s3 = x * 1812433253u + 1u;
            if ((s0 | s1 | s2 | s3) == 0) s0 = 1;
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>In [0, 1], both ends included.</summary>
        public static float value { get { return (Next() & 0x7FFFFF) / (float)0x7FFFFF; } }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>An int in [min, max): max is excluded; min when the range is empty.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return min + (int)(Next() % (uint)(max - min));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.x * v.x + v.y * v.y <= 1f) return v;
                }
            }
        }

        public static Vector3 onUnitSphere { get { return insideUnitSphere.normalized; } }
    }
}
