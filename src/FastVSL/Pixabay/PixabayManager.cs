/*
 * Searches images through the Pixabay API and reports results by Unity events. SearchImages builds
 * a sorted query URL and hashes it into a cache key. With a still-valid cached reply it parses
 * that; otherwise ReadFromUrl fetches the URL and stores the reply for one day before parsing it.
 * ParseJsonResponse turns the hits into PixabayData and raises OnSearchResult and
 * OnMaxResultsCount, or OnApiError. Start loads the cache dictionary from PlayerPrefs and
 * SaveCache writes it back after each change. TestKey runs a small search and raises OnTestOk or
 * OnTestFail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MiniJSON;
using FastVSL.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace FastVSL.Pixabay
{
    /// <summary>
    /// This class is designed to manage pixabay api.
    /// </summary>
    public class PixabayManager : MonoBehaviour
    {
        /// <summary>
        /// automatically invoked event for handling errors
        /// </summary>
        [HideInInspector]
        public PixabayRequestsResult OnApiError = new PixabayRequestsResult();

        /// <summary>
        /// automatically invoked event with info about number of results in response
        /// </summary>
        [HideInInspector]
        public PixabayRequestsResult OnMaxResultsCount = new PixabayRequestsResult();

        /// <summary>
        /// Event for notification too long text query
        /// </summary>
        [HideInInspector]
        public UnityEvent OnRequestTooLong = new UnityEvent();

        /// <summary>
        /// Event for displaying results of search
        /// </summary>
        public PixabayResult OnSearchResult = new PixabayResult();

        /// <summary>
        /// Event for handling errors on testing api key. 
        /// </summary>
        [HideInInspector]
        public PixabayFailEvent OnTestFail = new PixabayFailEvent();
                                      
        /// <summary>
        /// Event for handling successful result of testing api key. 
        /// </summary>
        [HideInInspector]
        public UnityEvent OnTestOk = new UnityEvent();

        /// <summary>
        /// The setting (environment variable) that holds the address of the pixabay server, e.g.
        /// "http://127.0.0.1:5000/"; unset, the program uses pixabay.com.
        /// </summary>
        public const string AddressSetting = "FASTVSL_PIXABAY_URL";
        //URL to pixabai api 
        private static string _API_URL => Environment.GetEnvironmentVariable(AddressSetting) is string address ? address.TrimEnd('/') + "/api/?" : "https://pixabay.com/api/?";
        /// <summary>
        /// PlayerPrefs key under which SaveCache stores the whole cache as one JSON string and
        /// Start reads it back.
        /// </summary>
        private const string _CACHE_KEY = "FVSL_PIXABAY_CACHE";
        //1 day of valid period 
        private const int _VALID_PERIOD = 1 * 24 * 60 * 60;
        /// <summary>
        /// Max items per page is restricted by pixabay server is 200
        /// </summary>
        private readonly int _itemsPerPage = 200;
        /// <summary>
        /// Keyed by the hash of the full request URL, so the same query with another page or API
        /// key is a separate entry; Start replaces this dictionary with the stored one.
        /// </summary>
        private Dictionary<string, PixabayCacheData> _cache = new Dictionary<string, PixabayCacheData>();

        /// <summary>
        /// Test if pixabay key valid on pixabay server
        /// </summary>
        /// <param name="key">Api key</param>
        public void TestKey([NotNull] string key)
        {
            // Nothing is returned; the outcome comes later through OnTestOk or OnTestFail.
            StartCoroutine(DoTestKey(key));
        }

        /// <summary>
        /// Search by image query on pixabay
        /// </summary>
        /// <param name="query">text to search image</param>
        /// <param name="page">page number</param>
        /// <param name="apiKey">Api key</param>
        public void SearchImages(string query, int page, string apiKey)
        {
            // The limit applies to the escaped text, so a non-ASCII letter, written as several %XX
            // triples, counts as more than one character.
            var querytEscaped = WWW.EscapeURL(query);
            if (querytEscaped.Length > 100)
            {
                // Nothing is requested or cached for a query that is too long.
                OnRequestTooLong.Invoke();
            }
            else
            {
                // The query is escaped already; PrepareRequest adds no escaping of its own.
                Dictionary<string, string> requestParams = new Dictionary<string, string>
                {
                    {"key", apiKey},
                    {"page", "" + page},
                    {"per_page", "" + _itemsPerPage},
                    {"min_width", "640"},
                    {"min_height", "640"},
                    {"q", querytEscaped}
                };

                // Page 2 for "cat" with key K gives
                // "...api/?key=K&min_height=640&min_width=640&page=2&per_page=200&q=cat".
                string url = _API_URL + PrepareRequest(requestParams);
                // The hash covers the whole URL, so the same parameters always map to the same
                // entry.
                var cacheKey = HashExtension.ComputeObjectId(Encoding.ASCII.GetBytes(url));
                if (_cache.ContainsKey(cacheKey))
                {
                    PixabayCacheData cacheData;
                    if (_cache.TryGetValue(cacheKey, out cacheData))
                    {
                        // A fresh entry is parsed without a network request and without saving
                        // again.
                        if (TimeUtils.DateTimeToUnixTimestamp(DateTime.UtcNow) < cacheData.validTo)
                        {
                            ParseJsonResponse(cacheData.response);
                        }
                        else
                        {
                            // The stale entry is removed and saved before the refetch, which will
                            // store the new reply.
                            _cache.Remove(cacheKey);
                            SaveCache();
                            StartCoroutine(ReadFromUrl(url));
                        }
                    }
                    else
                    {
                        StartCoroutine(ReadFromUrl(url));
                    }
                }
                else
                {
                    StartCoroutine(ReadFromUrl(url));
                }
            }
        }

        /// <summary>
        /// Sorts the "key=value" strings so the URL, and with it the cache key, does not depend on
        /// dictionary order: {q: cat, key: K} gives "key=K&amp;q=cat".
        /// </summary>
        private static string PrepareRequest([NotNull] IDictionary<string, string> dictionary)
        {
            var items = new string[dictionary.Count];
            var i = 0;
            foreach (var keyValue in dictionary)
            {
                items[i++] = keyValue.Key + '=' + keyValue.Value;
            }
            Array.Sort(items);
            return String.Join("&", items);
        }

        private void ParseJsonResponse(string json)
        {
            var dict = (IDictionary<string, object>) Json.Deserialize(json);
            object totalHits;
            dict.TryGetValue("totalHits", out totalHits);
            object hits;
            dict.TryGetValue("hits", out hits);
            var hitList = (IList<object>)hits;
            // A reply with no "hits" raises only OnApiError and no result or count events.
            if (hitList != null)
            {
                // Keys missing from a hit give 0 or an empty string.
                var pixabayList = hitList.Cast<IDictionary<string, object>>().Select(dataDictionary => new PixabayData
                {
                    Id = ReadIntKey(dataDictionary, "id", 0),
                    PreviewHeight = ReadIntKey(dataDictionary, "previewHeight", 0),
                    WebformatHeight = ReadIntKey(dataDictionary, "webformatHeight", 0),
                    WebformatWidth = ReadIntKey(dataDictionary, "webformatWidth", 0),
                    PreviewWidth = ReadIntKey(dataDictionary, "previewWidth", 0),
                    PreviewUrl = ReadStringKey(dataDictionary, "previewURL", String.Empty),
                    WebformatUrl = ReadStringKey(dataDictionary, "webformatURL", String.Empty),
                    ImageWidth = ReadIntKey(dataDictionary, "imageWidth", 0),
                    ImageHeight = ReadIntKey(dataDictionary, "imageHeight", 0),
                }).ToList();

                // The list is raised first and the total count after it; PixabayPageController
                // uses the count for paging.
                OnSearchResult.Invoke(pixabayList);
                // An absent totalHits is sent as an empty string, which the page controller parses
                // as 0.
                OnMaxResultsCount.Invoke(totalHits == null ? string.Empty : totalHits.ToString());
            }
            else
            {
                OnApiError.Invoke("Bad response");
            }
        }

        private IEnumerator ReadFromUrl([NotNull] string url)
        {
            var www = new WWW(url);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                var response = www.text;
                var cacheKey = HashExtension.ComputeObjectId(Encoding.ASCII.GetBytes(url));
                // An existing entry is not overwritten, so the first stored reply and its expiry
                // stay.
                if (!_cache.ContainsKey(cacheKey))
                {
                    // The expiry is the current timestamp plus 86400 (1*24*60*60).
                    _cache.Add(cacheKey, new PixabayCacheData{cacheKey = cacheKey, response = response, validTo = TimeUtils.DateTimeToUnixTimestamp(DateTime.UtcNow) + _VALID_PERIOD});
                    SaveCache();
                }
                // The reply is parsed whether or not it was newly cached.
                ParseJsonResponse(response);
            }
            else
            {
                OnApiError.Invoke(www.error);
            }
        }

        /// <summary>
        /// Request dummy search to check if api key and url invalid
        /// </summary>
        /// <param name="apiKey">Api key</param>
        /// <returns></returns>
        private IEnumerator DoTestKey([NotNull] string apiKey)
        {
            // The search term is "user " followed by a random number from 0 up to int.MaxValue -
            // 1.
            var rnd = new System.Random();
            Dictionary<string, string> dictionary = new Dictionary<string, string>
                                                    {
                                                        {"key", apiKey},
                                                        {"page", "1"},
                                                        {"per_page", "5"},
                                                        {"q", WWW.EscapeURL("user " + rnd.Next(int.MaxValue))}
                                                    };
            string url = _API_URL + PrepareRequest(dictionary);

            var www = new WWW(url);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                // Success means only that the request had no error; the body is not inspected.
                OnTestOk.Invoke();
            }
            else
            {
                // The response body is reported when it is non-empty, and the WWW error text
                // otherwise.
                string err = !string.IsNullOrEmpty(www.text) ? www.text : www.error;
                OnTestFail.Invoke(err);
            }
        }

        private static int ReadIntKey(IDictionary<string, object> dict, string key, int defVal)
        {
            var result = defVal;
            object data;
            if (dict != null && dict.TryGetValue(key, out data))
            {
                // The value goes through text into int.Parse: 640 gives 640, while a fractional or
                // out-of-range number throws.
                result = int.Parse(data.ToString());
            }
            return result;
        }

        private static string ReadStringKey(IDictionary<string, object> dict, string key, string defVal)
        {
            string result = defVal;
            object data;
            if (dict != null && dict.TryGetValue(key, out data))
            {
                result = data.ToString();
            }
            return result;
        }

        private void SaveCache()
        {
            // Every entry is written, including stale ones that no lookup has pruned yet.
            PlayerPrefs.SetString(_CACHE_KEY, new PixabayCacheWrapper(_cache).toJson());
            PlayerPrefs.Save();
        }

        private void Start()
        {
            // With nothing stored, the default is an empty "cache" list, which leaves the
            // dictionary empty.
            var json = PlayerPrefs.GetString(_CACHE_KEY, "{\"cache\":[]}");
            var pixabayCacheWrapper = JsonUtility.FromJson<PixabayCacheWrapper>(json);
            _cache = new Dictionary<string, PixabayCacheData>();
            if (pixabayCacheWrapper.cache.Length <= 0) return;
            foreach (var data in pixabayCacheWrapper.cache)
            {
                // Add throws if the stored data holds the same cacheKey twice; expired entries are
                // loaded too and removed only when looked up.
                _cache.Add(data.cacheKey, data);
            }
        }
    }
}
