/*
 * Parses JSON API documents into typed objects. ParseDocument deserializes the text with MiniJSON
 * and checks the top level. It turns each resource in data into an instance of the class bound to
 * its type name, and each entry in errors into a JsonApiError. Bindings come from
 * JsonApiTypeAttribute on classes in the loaded assemblies, scanned once and cached. A JSON value
 * goes to the member whose JsonApiAttributeAttribute names its key; failing that, to a field named
 * like the key or like it with a leading underscore; failing that, to a writable property. Each
 * value passes through the member's converter, enum parsing or Convert.ChangeType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FastVSL.Utils.JsonApi.Attributes;
using FastVSL.Utils.JsonApi.Exceptions;
using JetBrains.Annotations;
using MiniJSON;

namespace FastVSL.Utils.JsonApi
{
    public static class JsonApi
    {
        private const string _INVALID_JSON_OBJECT = "Invalid json object.";
        private const string _NOT_JSON = "Failed to parse a string as a json.";
        private const string _INVALID_ERROR_OBJECT =
            "Error objects MUST be returned as an array keyed by errors in the top level of a JSON API document.";
        private const string _NOT_ERROR_OBJECT = "The entity must be an error object.";
        private const string _NOT_RESOURCE_OBJECT = "Data must be a valid a resource object.";
        private const string _TYPE_IS_MISSING = "A resource object MUST contain 'type'.";
        private const string _LACK_OF_BINDINGS = "No binding for 'name' was found.";
        private const string _INVALID_ATTRIBUTE_OBJECT =
            "The value of the attributes key MUST be an object (an attributes object).";

        /// <summary>
        /// Null until Bindings is first read; built then and reused afterwards.
        /// </summary>
        private static IDictionary<string, Type> _bindings;

        private static IDictionary<string, Type> Bindings
        {
            get
            {
                if (_bindings != null)
                {
                    return _bindings;
                }

                // Only assemblies loaded at the time of the first lookup are scanned, and when two
                // classes claim the same type name, the one scanned last wins.
                var result = new Dictionary<string, Type>();
                var attributeType = typeof(JsonApiTypeAttribute);
                var domain = AppDomain.CurrentDomain;
                var assemblies = domain.GetAssemblies();

                foreach (var assembly in assemblies)
                {
                    var types = assembly.GetTypes();

                    foreach (var type in types)
                    {
                        // Inherited attributes are not read, so a subclass needs its own
                        // JsonApiTypeAttribute to be found.
                        var attributes = (JsonApiTypeAttribute[]) type.GetCustomAttributes(attributeType, false);

                        foreach (var apiTypeAttribute in attributes)
                        {
                            result[apiTypeAttribute.TypeName] = type;
                        }
                    }
                }

                _bindings = result;

                return _bindings;
            }
        }

        [NotNull]
        public static JsonApiDocument ParseDocument([NotNull] string json)
        {
            // Trimming first makes whitespace-only input fail as invalid rather than reach the
            // parser.
            json = json.Trim();

            if (json.Length == 0)
            {
                throw new JsonApiInvalidDataException(_INVALID_JSON_OBJECT);
            }

            // A top-level array or scalar fails the cast and gives null.
            var root = Json.Deserialize(json) as IDictionary<string, object>;

            if (root == null)
            {
                throw new JsonApiInvalidDataException(_NOT_JSON);
            }

            IList<JsonApiResource> data = null;

            if (root.ContainsKey("data"))
            {
                // An explicit null data still yields an empty, non-null list, so 'data': null
                // together with errors is rejected by JsonApiDocument.
                data = JsonApi.ParsePrimaryData(root["data"]);
            }

            IList<JsonApiError> errors = null;

            if (root.ContainsKey("errors"))
            {
                if (!(root["errors"] is IList<object> errorsObject))
                {
                    throw new JsonApiInvalidDataException(_INVALID_ERROR_OBJECT);
                }

                errors = JsonApi.ParseErrors(errorsObject);
            }

            IDictionary<string, object> meta = null;

            if (root.ContainsKey("meta"))
            {
                // A meta value that isn't an object is dropped as null, which fails the document
                // if neither data nor errors is present.
                meta = root["meta"] as IDictionary<string, object>;
            }

            return new JsonApiDocument(data, errors, meta);
        }

        [NotNull]
        private static IList<JsonApiResource> ParsePrimaryData([CanBeNull] object data)
        {
            var result = new List<JsonApiResource>();

            if (data == null)
            {
                return result;
            }

            // A single resource object becomes a one-item list; an array is parsed element by
            // element, and any element that isn't an object throws.
            if (!(data is IList<object> dataList))
            {
                result.Add(JsonApi.ParseResource(data));
            }
            else
            {
                result.AddRange(dataList.Select(JsonApi.ParseResource));
            }

            return result;
        }

        [NotNull]
        private static IList<JsonApiError> ParseErrors([NotNull] IEnumerable<object> errors)
        {
            var result = new List<JsonApiError>();

            foreach (var errorObject in errors)
            {
                if (!(errorObject is IDictionary<string, object> error))
                {
                    throw new JsonApiInvalidDataException(_NOT_ERROR_OBJECT);
                }

                var jsonApiError = new JsonApiError();
                // JsonApiError has no mapping attributes, so a key such as title lands in its
                // underscore field _title through the lazy lookup.
                JsonApi.ParseAttributes(error, jsonApiError, jsonApiError.GetType());

                result.Add(jsonApiError);
            }

            return result;
        }

        [NotNull]
        private static JsonApiResource ParseResource([NotNull] object data)
        {
            if (data is IDictionary<string, object> obj)
            {
                return JsonApi.ParseResource(obj);
            }

            throw new JsonApiInvalidDataException(_NOT_RESOURCE_OBJECT);
        }

        [NotNull]
        private static JsonApiResource ParseResource([NotNull] IDictionary<string, object> data)
        {
            // type must be present and a string; a numeric or null type counts as missing.
            if (!((data.ContainsKey("type") ? data["type"] as string : null) is string type))
            {
                throw new JsonApiInvalidDataException(_TYPE_IS_MISSING);
            }

            var clrType = GetType(type);
            // The bound class needs a parameterless constructor; an unknown type name has already
            // thrown JsonApiTypeNotFoundException in the call above.
            var resource = Activator.CreateInstance(GetType(type));

            if (data.ContainsKey("attributes"))
            {
                // Without attributes, the new instance keeps its constructor defaults; an
                // attributes value that isn't an object reaches ParseAttributes as null and
                // throws.
                JsonApi.ParseAttributes(data["attributes"] as IDictionary<string, object>, resource, clrType);
            }

            // Only a string id is kept; a number or an absent id gives null.
            var id = data.ContainsKey("id") ? data["id"] as string : null;

            return new JsonApiResource(id, type, resource);
        }

        [NotNull]
        private static Type GetType([NotNull] string name)
        {
            if (!Bindings.ContainsKey(name))
            {
                throw new JsonApiTypeNotFoundException(_LACK_OF_BINDINGS);
            }

            return Bindings[name];
        }

        public static void ParseAttributes([CanBeNull] IDictionary<string, object> attributes,
            [NotNull] object obj,
            [NotNull] Type type)
        {
            if (attributes == null)
            {
                throw new JsonApiInvalidDataException(_INVALID_ATTRIBUTE_OBJECT);
            }

            // Keys are handled one at a time in the dictionary's order, and keys with no matching
            // member are ignored.
            foreach (var keyValuePair in attributes)
            {
                JsonApi.ParseSingleAttribute(keyValuePair.Key, keyValuePair.Value, obj, type);
            }
        }

        private static void ParseSingleAttribute(string name, object value, [NotNull] object obj, Type type)
        {
            // Fields are scanned before properties, and the first member whose mapping matches the
            // key takes the value, so a field mapping shadows a property mapping for the same key.
            var fields = type.GetFields(
                BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.SetField);

            foreach (var field in fields)
            {
                bool IsMatch(JsonApiAttributeAttribute mapping)
                {
                    // Each mapping uses its own comparison, e.g. Name 'Title' with
                    // OrdinalIgnoreCase matches the key 'title', while with the default Ordinal it
                    // does not.
                    return name.Equals(mapping.Name, mapping.Comparison);
                }

                var attributes = (JsonApiAttributeAttribute[])
                    field.GetCustomAttributes(typeof(JsonApiAttributeAttribute), true);

                if (!attributes.Any(IsMatch))
                {
                    continue;
                }

                JsonApi.SetValue(value, field, obj);

                return;
            }

            var properties = type.GetProperties(
                BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

            foreach (var property in properties)
            {
                bool IsMatch(JsonApiAttributeAttribute mapping)
                {
                    return name.Equals(mapping.Name, mapping.Comparison);
                }

                var attributes = (JsonApiAttributeAttribute[])
                    property.GetCustomAttributes(typeof(JsonApiAttributeAttribute), true);

                if (!attributes.Any(IsMatch))
                {
                    continue;
                }

                JsonApi.SetValue(value, property, obj);

                return;
            }

            //If there was no 'Attribute', try setting the field/property with the identical name.
            JsonApi.ParseLazyAttribute(name, value, obj, type);
        }

        private static void ParseLazyAttribute(string name, object value, [NotNull] object obj, Type type)
        {
            // The exact name is tried before the underscored one, both ignoring case: the key
            // 'status' finds a field status or Status first, otherwise _status.
            var field = type.GetField(name,
                            BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public |
                            BindingFlags.NonPublic | BindingFlags.SetField) ??
                        type.GetField("_" + name,
                            BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.NonPublic |
                            BindingFlags.SetField);

            if (field != null)
            {
                JsonApi.SetValue(value, field, obj);

                return;
            }

            var property =
                type.GetProperty(name,
                    BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

            // Read-only properties and keys with no matching member are skipped without error.
            if (property == null || !property.CanWrite)
            {
                return;
            }

            JsonApi.SetValue(value, property, obj);
        }

        private static object ConvertValue(object value, [NotNull] MemberInfo memberInfo, [NotNull] Type type)
        {
            // Only the first converter attribute found is used, and it replaces all other
            // conversion.
            var converter = memberInfo.GetCustomAttributes(typeof(JsonApiConverterAttribute), true).FirstOrDefault();

            if (converter != null)
            {
                return ((JsonApiConverterAttribute) converter).ChangeType(value, type);
            }

            if (type.IsEnum && value is string)
            {
                var str = (string) value;

                // Enum names parse ignoring case, e.g. 'OPEN' sets a member named Open; an empty
                // string gives the enum's zero value, and an unknown name makes Enum.Parse throw.
                return string.IsNullOrEmpty(str) ? Activator.CreateInstance(type) : Enum.Parse(type, str, true);
            }

            // Handles the remaining cases, e.g. a long value into an int field; an out-of-range
            // number or an incompatible type makes Convert.ChangeType throw, which ends the whole
            // parse.
            return Convert.ChangeType(value, type);
        }

        private static void SetValue(object value, [NotNull] FieldInfo fieldInfo, object obj)
        {
            fieldInfo.SetValue(obj, JsonApi.ConvertValue(value, fieldInfo, fieldInfo.FieldType));
        }

        private static void SetValue(object value, [NotNull] PropertyInfo propertyInfo, object obj)
        {
            propertyInfo.SetValue(obj, JsonApi.ConvertValue(value, propertyInfo, propertyInfo.PropertyType), null);
        }
    }
}
