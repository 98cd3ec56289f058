/*
 * Holds an auth token, a login and a user name; the attributes map the type to users, and Token
 * and UserName to auth_token and name.
 */
#region Usings

using FastVSL.Utils.JsonApi.Attributes;

#endregion

namespace FastVSL.LorviVik.Models
{
    [JsonApiType("users")]
    public class AuthData
    {
        [JsonApiAttribute("auth_token")]
        public string Token;
        public string Login;
        [JsonApiAttribute("name")]
        public string UserName;
    }
}
