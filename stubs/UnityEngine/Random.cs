// Stand-in for UnityEngine.Random: a shared random generator.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static float value { get { lock (random) return (float)random.NextDouble(); } }

        /// <summary>A float from min to max, both included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>An int from min included to max excluded.</summary>
        public static int Range(int min, int max) { lock (random) return max <= min ? min : random.Next(min, max); }
    }
}
