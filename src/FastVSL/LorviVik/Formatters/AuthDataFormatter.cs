/*
 * Writes an AuthData object to a stream as a one-field JSON object that holds its token, and
 * rejects any other value. Reading back is not supported, and no preferred file extension is
 * reported.
 */
#region Usings

using System;
using System.IO;
using FastVSL.Core.Data;
using FastVSL.LorviVik.Models;

#endregion

namespace FastVSL.LorviVik.Formatters
{
    public class AuthDataFormatter : IFormatter
    {
        /// <summary>
        /// Doubled braces are literal braces for string.Format, so a token abc is written as
        /// {"auth_token":"abc"}.
        /// </summary>
        private const string _FORMAT = "{{\"auth_token\":\"{0}\"}}";
        private const string _ERROR_MESSAGE_FORMAT = "AuthDataFormatter can serialize only 'AuthData' objects, but got '{0}'";


        public string GetPreferredExtension(Type type)
        {
            return string.Empty;
        }

        public void Serialize<TValue>(Stream stream, TValue value, Type type)
        {
                var authData = value as AuthData;
                // The message names the generic type argument TValue, not the runtime type of
                // value.
                if (authData == null)
                    throw new ArgumentException(
                        string.Format(_ERROR_MESSAGE_FORMAT, typeof(TValue).Name),
                        "value");

                var writer = new StreamWriter(stream);
                var jsonString = string.Format(_FORMAT, authData.Token);
                writer.Write(jsonString);
                // The writer is flushed but not disposed, so the caller's stream stays open after
                // the call.
                writer.Flush();
        }

        public TValue Deserialize<TValue>(Stream stream, Type type)
        {
            throw new NotSupportedException("Deserialize isn't supported for AuthDataFormatter formatter.");
        }
    }
}
