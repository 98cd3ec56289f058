using System;
using FastVSL.Utils.JsonApi.Attributes;
using JetBrains.Annotations;

namespace FastVSL.Vimeo.Models
{
    /// <summary>
    /// The body of a Vimeo API error answer, e.g.
    /// {"error":"…","link":null,"developer_message":"…","error_code":8003}.
    /// </summary>
    [Serializable]
    public class ErrorResponse
    {
        /// <summary>
        /// The text meant for the user.
        /// </summary>
        [PublicAPI]
        [JsonApiAttribute("error", StringComparison.Ordinal)]
        public string Error { get; set; }

        [PublicAPI]
        [JsonApiAttribute("link", StringComparison.Ordinal)]
        public string Link { get; set; }

        [PublicAPI]
        [JsonApiAttribute("error_code", StringComparison.Ordinal)]
        public int ErrorCode { get; set; }

        [PublicAPI]
        [JsonApiAttribute("developer_message", StringComparison.Ordinal)]
        public string DeveloperMessage { get; set; }

        public override string ToString()
        {
            return Error;
        }
    }
}
