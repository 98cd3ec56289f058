/*
 * Abstract base for per-member converters: JsonApi passes the raw JSON value and the member's type
 * to ChangeType before assigning.
 */
using System;
using JetBrains.Annotations;

namespace FastVSL.Utils.JsonApi.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public abstract class JsonApiConverterAttribute : Attribute
    {
        public abstract object ChangeType([CanBeNull] object value, [NotNull] Type type);
    }
}
