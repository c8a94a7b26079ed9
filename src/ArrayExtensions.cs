/*
 * randomElement returns one uniformly chosen item, and shuffleArray returns a new randomly ordered
 * array, leaving the source unchanged.
 */
using System;
using System.Linq;
using UnityEngine;

public static class ArrayExtensions
{
    public static T randomElement<T>(T[] source)
    {
        System.Random rnd = new System.Random();
        return source[rnd.Next(0, source.Length)];
    }

    public static T[] shuffleArray<T>(T[] source)
    {
        System.Random rnd = new System.Random();
        return source.OrderBy<T, int>((item => rnd.Next())).ToArray<T>();
    }

}
