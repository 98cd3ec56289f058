/*
 * Copies the cache dictionary's values into an array so JsonUtility, which cannot serialize
 * dictionaries, can write them as a "cache" list. Keys are dropped because each entry holds its
 * own cacheKey.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using JetBrains.Annotations;

namespace FastVSL.Pixabay
{
    [Serializable]
    public class PixabayCacheWrapper
    {
        public PixabayCacheData[] cache;

        public PixabayCacheWrapper([CanBeNull]Dictionary<string, PixabayCacheData> dict)
        {
            // A null dictionary gives an empty array, which is written as an empty list.
            cache = new PixabayCacheData[dict != null ? dict.Count : 0];
            var i = 0;
            if (dict != null)
            {
                foreach (var kv in dict)
                {
                    cache[i++] = kv.Value;
                }
            }
        }

        public string toJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
