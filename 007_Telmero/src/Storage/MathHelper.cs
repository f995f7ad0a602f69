/*
 * Rounds halves upward, so 2.5 gives 3 and -2.5 gives -2, for decimal and double alike.
 */
using System;

namespace Telmero.Storage
{
    [Serializable]
    public static class MathHelper
    {
        public static int Round(decimal number)
        {
            return (int)(Math.Floor(number + 0.5m));
        }

        public static int Round(double number)
        {
            return (int)(Math.Floor(number + 0.5));
        }
    }
}
