/*
 * Exception whose message contrasts the two type names, e.g. 'article' and 'people' give "Expected
 * type is 'article' but got 'people'".
 */
using System;
using JetBrains.Annotations;

namespace FastVSL.Utils.JsonApi.Exceptions
{
    public class JsonApiInvalidTypeException : Exception
    {
        private const string _FORMAT = "Expected type is '{0}' but got '{1}'";

        public JsonApiInvalidTypeException([NotNull] string expectedType, [CanBeNull] string actualType) :
            base(string.Format(_FORMAT, expectedType, actualType))
        {
        }
    }
}
