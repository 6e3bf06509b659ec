// Stand-in for UnityEngine's Random (engine API): a seeded xorshift128 generator, fixed seed at start so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random() { InitState(0); }

        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>Uniform in [0, 1], both ends included.</summary>
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        /// <summary>Uniform in [min, max], both ends included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>Uniform in [min, max), max excluded; min when the range is empty; (max, min] when min is larger.</summary>
        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + Next() % (uint)((long)max - min));
            if (min > max) return (int)(min - Next() % (uint)((long)min - max));
            return min;
        }
    }
}
