// Stand-in for UnityEngine.Random: a seeded xorshift128 generator; Range(int,int) excludes the maximum.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s_x, s_y, s_z, s_w;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            s_x = (uint)seed;
            s_y = s_x * 1812433253u + 1u;
            s_z = s_y * 1812433253u + 1u;
            s_w = s_z * 1812433253u + 1u;
        }

        static uint Next()
        {
            uint t = s_x ^ (s_x << 11);
            s_x = s_y; s_y = s_z; s_z = s_w;
            s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
            return s_w;
        }

        // In [0, 1].
        public static float value { get { return (Next() & 0x7FFFFF) / (float)0x7FFFFF; } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max < min) return max + 1 + (int)(Next() % (uint)(min - max));
            return min + (int)(Next() % (uint)(max - min));
        }
    }
}
