/*
 * Serializes a UserCredential to a stream as a JSON object with provider, login and password
 * fields, escaping the login and password by hand; deserializing always throws. Serialize checks
 * the type, builds the text with string.Format and the private Encode helper, then flushes a
 * StreamWriter over the caller's stream without closing it.
 */
#region Usings

using System;
using System.IO;
using System.Text;
using FastVSL.Core.Data;
using FastVSL.LorviVik.Models;

#endregion

namespace FastVSL.LorviVik.Formatters
{
    public class UserCredentialFormatter : IFormatter
    {
        /// <summary>
        /// Doubled braces print literal braces; the placeholders take the provider as given and the
        /// encoded login and password.
        /// </summary>
        private const string _FORMAT = "{{\"provider\":\"{0}\",\"login\":\"{1}\",\"password\":\"{2}\"}}";
        private const string _ERROR_MESSAGE_FORMAT = "UserCredentialFormatter can serialize/deserialize only 'UserCredential' objects, but got '{0}'";

        public string GetPreferredExtension(Type type)
        {
            return string.Empty;
        }

        public void Serialize<TValue>(Stream stream, TValue value, Type type)
        {
            var credential = value as UserCredential;
            // Null and every other type are rejected, and the message reports typeof(TValue), the
            // declared type argument.
            if (credential == null)
                throw new ArgumentException(
                    string.Format(_ERROR_MESSAGE_FORMAT, typeof(TValue).Name),
                    "value");

            var writer = new StreamWriter(stream);
            // Login and Password must not be null, since Encode reads value.Length.
            var jsonString = string.Format(_FORMAT,
                credential.Provider, 
                Encode(credential.Login),
                Encode(credential.Password));
            writer.Write(jsonString);
            writer.Flush();
        }

        public TValue Deserialize<TValue>(Stream stream, Type type)
        {
            throw new NotSupportedException("Deserialize isn't supported for UserCredentialFormatter formatter.");
        }

        private static string Encode(string value)
        {
            var sb = new StringBuilder(value.Length);

            foreach (var character in value.ToCharArray())
            {
                switch (character)
                {
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        var i = Convert.ToInt32(character);
                        if (i >= 32 && i <= 126) // 126 for tilda '~'
                        {
                            sb.Append(character);
                        }
                        else
                        {
                            sb.Append("\\u");
                            sb.Append(i.ToString("x4"));
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
