/*
 * Small extension helpers: last-item access and removal on lists, pruning of dead Unity objects,
 * grouped adds into list-valued dictionaries, and dropping a vector's height axis.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Telvelor.Framework
{
    public static class Extensions
    {
        /// <summary>
        /// Throws on an empty list, because index -1 is out of range.
        /// </summary>
        public static T LastOne<T>(this IList<T> list)
        {
            return list[list.Count - 1];
        }

        public static void RemoveLastOne<T>(this List<T> list)
        {
            list.RemoveAt(list.Count - 1);
        }

        /// <summary>
        /// Drops null entries and destroyed objects, which Unity's == counts as null.
        /// </summary>
        public static void ClearNull<T>(this List<T> list) where T : Object
        {
            list.RemoveAll(x => x == null);
        }

        /// <summary>
        /// Makes the key's list on first use. For example, adding 1 and then 2 under "a" gives "a"
        /// → [1, 2].
        /// </summary>
        public static void AddEX<TKey, TValue>(this Dictionary<TKey, List<TValue>> dic, TKey key, TValue value)
        {
            if (!dic.ContainsKey(key))
            {
                dic.Add(key, new List<TValue>());
            }
            dic[key].Add(value);
        }

        /// <summary>
        /// Keeps x and z and drops y, so (1, 5, 3) gives (1, 3).
        /// </summary>
        public static Vector2 ToVector2_XZ2XY(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.z);
        }
    }
}
