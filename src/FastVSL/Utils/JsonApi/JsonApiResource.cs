/*
 * Pairs a parsed resource instance with its JSON API type name and id; when built by JsonApi, the
 * id is null if the source had none or a non-string one.
 */
using JetBrains.Annotations;

namespace FastVSL.Utils.JsonApi
{
    public class JsonApiResource
    {
        public JsonApiResource(string id, string type, object resource)
        {
            Id = id;
            Type = type;
            Resource = resource;
        }

        [CanBeNull]
        public string Id { get; private set; }

        [NotNull]
        public string Type { get; private set; }

        [NotNull]
        public object Resource { get; private set; }
    }
}
