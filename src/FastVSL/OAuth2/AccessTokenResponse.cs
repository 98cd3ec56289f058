/*
 * OAuth2 token response filled from JSON: each property is tagged with the JSON key it is read
 * from, matched ordinally. AuthorizationClient fills it through JsonApi.ParseAttributes after the
 * token exchange.
 */
using FastVSL.Utils.JsonApi.Attributes;
using JetBrains.Annotations;

namespace FastVSL.OAuth2
{
    public class AccessTokenResponse
    {
        [PublicAPI]
        [JsonApiAttribute("access_token", System.StringComparison.Ordinal)]
        public string AccessToken { get; set; }

        [PublicAPI]
        [JsonApiAttribute("token_type", System.StringComparison.Ordinal)]
        public string TokenType { get; set; }

        /// <summary>
        /// ExpiresIn and CreatedAt are ints, so the JSON numbers must fit in 32 bits.
        /// </summary>
        [PublicAPI]
        [JsonApiAttribute("expires_in", System.StringComparison.Ordinal)]
        public int ExpiresIn { get; set; }

        [PublicAPI]
        [JsonApiAttribute("refresh_token", System.StringComparison.Ordinal)]
        public string RefreshToken { get; set; }

        [PublicAPI]
        [JsonApiAttribute("scope", System.StringComparison.Ordinal)]
        public string Scope { get; set; }

        [PublicAPI]
        [JsonApiAttribute("created_at", System.StringComparison.Ordinal)]
        public int CreatedAt { get; set; }
    }
}
