// Stand-in for Unity's UnityEngine.JsonUtility (engine host; not rebuilt): maps the public and [SerializeField] fields
// of [Serializable] types (primitives, enums as numbers, strings, arrays, List<T>, nested classes and structs)
// to and from JSON with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly object Skip = new object();

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    WriteObject(writer, obj, 0);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default : (T)result;
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object obj = Cloner.CreateInstance(type);
            Populate(obj, Parse(json));
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrWhiteSpace(json) && objectToOverwrite != null)
            {
                Populate(objectToOverwrite, Parse(json));
            }
        }

        private static JsonElement Parse(string json)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        throw new ArgumentException("JSON must represent an object type.");
                    }
                    return doc.RootElement.Clone();
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        private static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth <= 10)
            {
                foreach (FieldInfo f in Cloner.SerializedFields(obj.GetType()))
                {
                    if (Cloner.IsSerializable(f.FieldType))
                    {
                        w.WritePropertyName(f.Name);
                        WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
                    }
                }
            }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string))
            {
                w.WriteStringValue((string)v ?? string.Empty);
            }
            else if (t == typeof(bool))
            {
                w.WriteBooleanValue((bool)v);
            }
            else if (t.IsEnum)
            {
                w.WriteNumberValue(Convert.ToInt64(v));
            }
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsFinite(d))
                {
                    if (t == typeof(float))
                    {
                        w.WriteNumberValue((float)d);
                    }
                    else
                    {
                        w.WriteNumberValue(d);
                    }
                }
                else
                {
                    w.WriteNumberValue(0);
                }
            }
            else if (t == typeof(ulong))
            {
                w.WriteNumberValue((ulong)v);
            }
            else if (t.IsPrimitive)
            {
                w.WriteNumberValue(Convert.ToInt64(v));
            }
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o != null ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null)
                {
                    foreach (object item in (IEnumerable)v)
                    {
                        WriteValue(w, item, element, depth + 1);
                    }
                }
                w.WriteEndArray();
            }
            else
            {
                WriteObject(w, v ?? Cloner.CreateInstance(t), depth);
            }
        }

        private static void Populate(object obj, JsonElement e)
        {
            foreach (FieldInfo f in Cloner.SerializedFields(obj.GetType()))
            {
                if (Cloner.IsSerializable(f.FieldType) && e.TryGetProperty(f.Name, out JsonElement p))
                {
                    object value = Read(p, f.FieldType);
                    if (value != Skip)
                    {
                        f.SetValue(obj, value);
                    }
                }
            }
        }

        private static object Read(JsonElement p, Type t)
        {
            JsonValueKind kind = p.ValueKind;
            if (t == typeof(string))
            {
                return kind == JsonValueKind.String ? p.GetString() : kind == JsonValueKind.Null ? null : p.GetRawText();
            }
            if (t == typeof(bool))
            {
                return kind == JsonValueKind.True ? true : kind == JsonValueKind.False ? (object)false : Skip;
            }
            if (t.IsEnum)
            {
                if (kind == JsonValueKind.Number && p.TryGetInt64(out long n))
                {
                    return Enum.ToObject(t, n);
                }
                return kind == JsonValueKind.String && Enum.TryParse(t, p.GetString(), true, out object parsed) ? parsed : Skip;
            }
            if (t.IsPrimitive)
            {
                if (kind != JsonValueKind.Number)
                {
                    return Skip;
                }
                if (t == typeof(float) || t == typeof(double))
                {
                    return Convert.ChangeType(p.GetDouble(), t);
                }
                return p.TryGetInt64(out long l) ? Convert.ChangeType(l, t) : Convert.ChangeType(Math.Truncate(p.GetDouble()), t);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return Skip;
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                if (kind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in p.EnumerateArray())
                    {
                        object value = Read(item, element);
                        items.Add(value == Skip ? (element.IsValueType ? Activator.CreateInstance(element) : null) : value);
                    }
                }
                if (!t.IsArray)
                {
                    return items;
                }
                Array array = Array.CreateInstance(element, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            object obj = Cloner.CreateInstance(t);
            if (kind == JsonValueKind.Object)
            {
                Populate(obj, p);
            }
            return obj;
        }
    }
}
