using System;
using FastVSL.Utils.JsonApi.Attributes;
using JetBrains.Annotations;

namespace FastVSL.Wistia.Models
{
    /// <summary>
    /// The body of a refused Wistia upload, {"error":"…"}.
    /// </summary>
    [Serializable]
    public class UploadErrorResponse
    {
        [PublicAPI]
        [JsonApiAttribute("error", StringComparison.Ordinal)]
        public string Error { get; set; }
    }
}
