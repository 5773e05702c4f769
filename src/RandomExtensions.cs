/*
 * Extension methods on System.Random: one draws a normal sample by the Box-Muller method, the
 * other draws an integer skewed by an exponent.
 */
using System;
using UnityEngine;

public static class RandomExtensions
{
    public static double NextGaussian(this System.Random r, double mu = 0, double sigma = 1)
    {
        var u1 = r.NextDouble();
        var u2 = r.NextDouble();

        // NextDouble can return 0, and Log(0) makes this result infinite.
        var rand_std_normal = Math.Sqrt(-2.0 * Math.Log(u1)) *
                     Math.Sin(2.0 * Math.PI * u2);

        var rand_normal = mu + sigma * rand_std_normal;

        return rand_normal;
    }

    public static int WeightedRandomNumber(this System.Random rand, float min, float max, float exponent)
    {
        // NextDouble is below 1, so val stays below max + 1, and truncation makes max the highest
        // reachable value.
        max = max + 1;
        var val = min + (max - min) * Mathf.Pow((float)rand.NextDouble(), exponent);
        return (int)val;
    }
}
