/*
 * OAuth2 error body filled from the JSON keys error, error_description and error_uri. It is also
 * built by hand for network failures, with the response code as Error.
 */
using System;
using FastVSL.Utils.JsonApi.Attributes;
using JetBrains.Annotations;

namespace FastVSL.OAuth2
{
    [Serializable]
    public class ErrorResponse
    {
        [PublicAPI]
        [JsonApiAttribute("error", StringComparison.Ordinal)]
        public string Error { get; set; }

        [PublicAPI]
        [JsonApiAttribute("error_description", StringComparison.Ordinal)]
        public string ErrorDescription { get; set; }

        [PublicAPI]
        [JsonApiAttribute("error_uri", StringComparison.Ordinal)]
        public string ErrorUri { get; set; }
    }
}
