/*
 * Serializable holder of login, password and provider, written as JSON by UserCredentialFormatter.
 */
#region Usings

using System;

#endregion

namespace FastVSL.LorviVik.Models
{
    [Serializable]
    public class UserCredential
    {
        public string Login;
        public string Password;
        public string Provider;
    }
}
