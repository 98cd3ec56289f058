/*
 * Raised when a resource's type name has no class bound to it.
 */
using System;
using JetBrains.Annotations;

namespace FastVSL.Utils.JsonApi.Exceptions
{
    public class JsonApiTypeNotFoundException : Exception
    {
        public JsonApiTypeNotFoundException(string message) : base(message)
        {
        }
    }
}
