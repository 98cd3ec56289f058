/*
 * Raised when a document or resource breaks the expected JSON API structure.
 */
using System;

namespace FastVSL.Utils.JsonApi.Exceptions
{
    public class JsonApiInvalidDataException : Exception
    {
        public JsonApiInvalidDataException(string message) : base(message)
        {
        }
    }
}
