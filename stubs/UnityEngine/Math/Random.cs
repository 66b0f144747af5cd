// Stand-in for Unity's UnityEngine.Random (stubs/UnityEngine): backed by System.Random, only the members the game and the other stand-in parts call.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unlike Unity's Random, there is no InitState or state here, so runs cannot be seeded or
        /// replayed.
        /// </summary>
        private static System.Random s_Random = new System.Random();

        // Inclusive [0, 1].
        public static float value
        {
            get { return s_Random.Next(0, 16777217) / 16777216f; }
        }

        // Inclusive min and max.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // Exclusive max; swapped bounds give (max, min] as in Unity.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                return s_Random.Next(minInclusive, maxExclusive);
            }
            return (int)s_Random.NextInt64((long)maxExclusive + 1L, (long)minInclusive + 1L);
        }
    }
}
