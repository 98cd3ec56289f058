/*
 * Holds a parsed top-level document and enforces its shape at construction: at least one of data,
 * errors and meta must be non-null, and data may not appear together with errors.
 */
using System.Collections.Generic;
using FastVSL.Utils.JsonApi.Exceptions;
using JetBrains.Annotations;

namespace FastVSL.Utils.JsonApi
{
    public class JsonApiDocument
    {
        public JsonApiDocument([CanBeNull] IList<JsonApiResource> data, [CanBeNull] IList<JsonApiError> errors,
            [CanBeNull] IDictionary<string, object> meta)
        {
            if (data == null && errors == null && meta == null)
            {
                throw new JsonApiInvalidDataException("The document MUST contain at least 'data', 'errors', or 'meta'");
            }

            // An empty data list still counts as present, so it cannot accompany errors.
            if (data != null && errors != null)
            {
                throw new JsonApiInvalidDataException(
                    "The members data and errors MUST NOT coexist in the same document.");
            }

            Data = data;
            Errors = errors;
            Meta = meta;
        }

        [CanBeNull]
        public IList<JsonApiResource> Data { get; private set; }

        [CanBeNull]
        public IList<JsonApiError> Errors { get; private set; }

        [CanBeNull]
        public IDictionary<string, object> Meta { get; private set; }
    }
}
