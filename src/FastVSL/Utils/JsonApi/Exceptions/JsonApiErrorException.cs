using System;
using JetBrains.Annotations;

namespace FastVSL.Utils.JsonApi.Exceptions
{
    public class JsonApiErrorException : Exception
    {
        private const string _UNKNOWN = "Unknown error.";

        /// <summary>
        /// The message is the error's title, or a fixed text when there is no error or no title.
        /// </summary>
        public JsonApiErrorException([CanBeNull] JsonApiError error, [CanBeNull] Exception innerException) :
            base(JsonApiErrorException.GetErrorMessage(error), innerException)
        {
            Error = error;
        }

        [CanBeNull]
        public JsonApiError Error { get; private set; }

        [NotNull]
        private static string GetErrorMessage([CanBeNull] JsonApiError error)
        {
            return error == null || error.Title == null ? _UNKNOWN : error.Title;
        }
    }
}
