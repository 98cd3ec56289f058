using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace FastVSL.Pixabay
{
    /// <summary>
    /// Structure used for packaging pixabay data
    /// </summary>
    public class PixabayData
    {
        /// <summary>
        /// Built by ParseJsonResponse from one entry of "hits"; absent keys leave 0 or an empty
        /// string, never null.
        /// </summary>
        public int Id;

        /// <summary>
        /// ImageWidth and ImageHeight describe the full image; the Preview and Webformat sizes
        /// belong to their own URLs.
        /// </summary>
        public int ImageHeight;

        public int ImageWidth;

        public int PreviewHeight;

        public string PreviewUrl;

        public int PreviewWidth;

        public int WebformatHeight;

        public string WebformatUrl;

        public int WebformatWidth;
    }


    /// <summary>
    /// Common event for pixabay results
    /// </summary>
    public class PixabayResult : UnityEvent<List<PixabayData>>
    {
    }


    /// <summary>
    /// Common event for results of pixabay requests
    /// </summary>
    public class PixabayRequestsResult : UnityEvent<String>
    {
    }


    /// <summary>
    /// Event for notification of pixabay riquests errors
    /// </summary>
    public class PixabayFailEvent : UnityEvent<String>
    {
    }
}
