/*
 * One cached search response: its key, the raw JSON text, and the timestamp after which it is
 * stale. A validTo of zero counts as stale at once.
 */
using System;
using UnityEngine;

namespace FastVSL.Pixabay
{
    [Serializable]
    public class PixabayCacheData
    {
        public string cacheKey;
        public string response;
        public long validTo;

        public PixabayCacheData()
        {
            cacheKey = string.Empty;
            response = string.Empty;
            validTo = 0;
        }
    }
}
