/*
 * Tracks paging for repeated searches. Repeating the same text and key asks for the next page of
 * 200 until the total reported through OnMaxResultsCount is passed, then wraps back to page 1.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace FastVSL.Pixabay
{
    public class PixabayPageController : MonoBehaviour
    {
        [SerializeField]
        PixabayManager pixabayManager;
        string apiKey = String.Empty;
        int maxRequests = 1;
        int page = 1;
        string searchText = String.Empty;

        public void Start()
        {

            pixabayManager.OnMaxResultsCount.AddListener(SetMaxRequest);

        }

        void SetMaxRequest(string max)
        {
            // A failed parse, such as of an empty string, sets maxRequests to 0, so the next
            // repeat returns to page 1.
            Int32.TryParse(max, out maxRequests);
        }

        public void SearchRequest(string searchRequestText, string key)
        {

            if (String.Compare(searchRequestText, searchText) == 0
                && String.Compare(key, apiKey) == 0)
            {
                // With 450 hits: 1*200 < 450 gives page 2, 400 < 450 gives page 3, and 600 >= 450
                // returns to page 1.
                if (page * 200 < maxRequests)
                {
                    page++;

                }
                else
                {
                    page = 1;
                }

                pixabayManager.SearchImages(searchRequestText, page, key);


            }
            else
            {
                page = 1;
                pixabayManager.SearchImages(searchRequestText, page, key);
                searchText = searchRequestText;
                apiKey = key;
            }

        }

        public void Reset()
        {
            searchText = String.Empty;
            apiKey = String.Empty;
            page = 1;
        }


    }
}
