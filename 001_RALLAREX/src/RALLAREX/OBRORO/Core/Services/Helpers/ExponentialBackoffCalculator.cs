/*
 * Picks a random wait in milliseconds for a retry, from 100 up to a bound that doubles with each
 * retry, capped at 30000.
 */
using System;

namespace RALLAREX.OBRORO.Core.Services.Helpers
{
    public class ExponentialBackoffCalculator
    {
        public const int MIN_INT_MILLISECONDS = 100;
        public const int MAX_INT_MILLISECONDS = 30000;

        public static int CalculateExponentialBackOffAmount(int retryCount)
        {
            if (retryCount == 0)
            {
                return MIN_INT_MILLISECONDS;
            }

            // retryCount 3 gives a bound of 8000, so the result falls in [100, 8000); retryCount 5
            // gives 32000, capped to 30000; above 10 the cap is used directly, which keeps the
            // power of two from overflowing int.
            var maxInt = Math.Min(retryCount > 10 ? MAX_INT_MILLISECONDS : (int)Math.Pow(2, retryCount) * 1000, MAX_INT_MILLISECONDS);

            return new Random().Next(MIN_INT_MILLISECONDS, maxInt);
        }
    }
}
