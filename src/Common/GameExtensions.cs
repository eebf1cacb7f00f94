using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small helpers on counts, lists and vectors used across the game.
/// </summary>
public static class GameExtensions
{
    /// <summary>
    /// Runs the action count times with the index.
    /// </summary>
    public static void Every(this int count, Action<int> action)
    {
        for (var i = 0; i < count; i++)
            action(i);
    }

    public static T RandomElement<T>(this IList<T> list)
    {
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static T GetRandomAndRemove<T>(this IList<T> list)
    {
        var index = UnityEngine.Random.Range(0, list.Count);
        var item = list[index];
        list.RemoveAt(index);
        return item;
    }

    public static T GetFirst<T>(this IList<T> list)
    {
        return list[0];
    }

    public static T GetLast<T>(this IList<T> list)
    {
        return list[list.Count - 1];
    }

    /// <summary>
    /// Runs the action on each item with its index.
    /// </summary>
    public static void For<T>(this IList<T> list, Action<T, int> action)
    {
        for (var i = 0; i < list.Count; i++)
            action(list[i], i);
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
            action(item);
    }

    /// <summary>
    /// Runs the action once on every unordered pair of items.
    /// </summary>
    public static void ForEachPair<T>(this IList<T> list, Action<T, T> action)
    {
        for (var i = 0; i < list.Count; i++)
            for (var j = i + 1; j < list.Count; j++)
                action(list[i], list[j]);
    }

    /// <summary>
    /// Index of the first item matching the predicate, or -1.
    /// </summary>
    public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
    {
        var index = 0;
        foreach (var item in items)
        {
            if (predicate(item))
                return index;
            index++;
        }
        return -1;
    }

    public static Vector2 GetXZ(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    /// <summary>
    /// Drops the height.
    /// </summary>
    public static Vector3 GetX0Z(this Vector3 v)
    {
        return new Vector3(v.x, 0, v.z);
    }

    /// <summary>
    /// Whether the points are at most distance apart.
    /// </summary>
    public static bool ApproxEq(this Vector3 a, Vector3 b, float distance)
    {
        return (a - b).sqrMagnitude <= distance * distance;
    }

    /// <summary>
    /// The same value on every axis.
    /// </summary>
    public static Vector3 ToVector3(this float value)
    {
        return new Vector3(value, value, value);
    }
}
