/*
 * Binds a JSON API resource type name to the class carrying it; several names may map to one
 * class, and subclasses don't inherit the binding.
 */
using System;
using JetBrains.Annotations;

namespace FastVSL.Utils.JsonApi.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class JsonApiTypeAttribute : Attribute
    {
        public JsonApiTypeAttribute([NotNull] string typeName)
        {
            TypeName = typeName;
        }

        [NotNull]
        public string TypeName { get; private set; }
    }
}
