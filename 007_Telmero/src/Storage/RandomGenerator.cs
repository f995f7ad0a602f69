/*
 * Shares one Random across the game and wraps it so that argument errors yield a fallback value
 * instead of an exception.
 */
using System;

namespace Telmero.Storage
{
    /// <summary>
    /// Random generator
    /// </summary>
    [Serializable]
    public static class RandomGenerator
    {
        private static readonly Random _rnd;

        static RandomGenerator()
        {
            // The seed is the current second times the current minute, so any start in minute 0 or
            // at second 0 gets seed 0.
            _rnd = new Random(DateTime.Now.Second*DateTime.Now.Minute);
        }

        public static int Next(int maxValue)
        {
            try
            {
                return _rnd.Next(maxValue);
            }
            catch
            {
                // Any exception from Random.Next, such as a negative bound, gives 0.
                return 0;
            }
        }

        public static int Next(int minValue, int maxValue)
        {
            try
            {
                return _rnd.Next(minValue, maxValue);
            }
            catch
            {
                // On failure returns the integer midpoint; e.g. Next(12, 11) throws inside and
                // gives (12 + 11) / 2 = 11.
                return (minValue + maxValue)/2;
            }
        }

        public static double NextDouble()
        {
            // Not wrapped in a try block, unlike the Next overloads.
            return _rnd.NextDouble();
        }
    }
}
