/*
 * Maps a field or property to the JSON attribute key it receives. Several can sit on one member so
 * that it accepts more than one key, and Comparison decides whether matching ignores case.
 */
using System;
using JetBrains.Annotations;

namespace FastVSL.Utils.JsonApi.Attributes
{
    [AttributeUsage(
       AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class JsonApiAttributeAttribute : Attribute
    {
        public JsonApiAttributeAttribute([NotNull] string name,
            StringComparison comparison = StringComparison.Ordinal)
        {
            Name = name;
            Comparison = comparison;
        }

        [NotNull]
        public string Name { get; private set; }

        public StringComparison Comparison { get; private set; }
    }
}
