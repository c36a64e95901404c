using System.Threading;

namespace EData
{
    /// <summary>
    /// The seed of the masks that the E-values (Eint, Efloat, Ebool) keep their values under, so that a memory
    /// scanner does not find the plain number. Set again at each load: the values are not persistent.
    /// </summary>
    public static class ECtrl
    {
        private static long data;
        private static int count;

        public static void SetData(long seed)
        {
            Interlocked.Exchange(ref data, seed);
        }

        /// <summary>A new mask for one value.</summary>
        internal static int NextMask()
        {
            long seed = Interlocked.Read(ref data);
            int n = Interlocked.Increment(ref count);
            return (int)(seed ^ (seed >> 32)) ^ (n * -1640531535);
        }
    }
}
