// Stand-in for MiniJSON.Json (Calvin Rien's MiniJSON): parse/serialize over System.Text.Json into
// Dictionary<string,object>, List<object>, long, double, string, bool and null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Returns null when the text is null or not valid JSON.
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (var document = JsonDocument.Parse(json))
                {
                    return Convert(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject())
                    {
                        dictionary[property.Name] = Convert(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in element.EnumerateArray())
                    {
                        list.Add(Convert(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    var raw = element.GetRawText();
                    // A number without '.', 'e' or 'E' that fits a long comes back as a long, and
                    // any other number comes back as a double, so "1e5" gives 100000.0 and an
                    // integer beyond the long range gives a double. MiniJSON instead reads any
                    // number without '.' with Int64.TryParse, so both of those cases give 0 there.
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && element.TryGetInt64(out var integer))
                    {
                        return integer;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            var builder = new StringBuilder();
            Write(builder, obj);
            return builder.ToString();
        }

        private static void Write(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string text)
            {
                WriteString(builder, text);
            }
            else if (value is char character)
            {
                WriteString(builder, character.ToString());
            }
            else if (value is bool flag)
            {
                builder.Append(flag ? "true" : "false");
            }
            else if (value is IDictionary dictionary)
            {
                builder.Append('{');
                var first = true;
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    WriteString(builder, entry.Key.ToString());
                    builder.Append(':');
                    Write(builder, entry.Value);
                    first = false;
                }
                builder.Append('}');
            }
            else if (value is IList list)
            {
                builder.Append('[');
                for (var i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        builder.Append(',');
                    }
                    Write(builder, list[i]);
                }
                builder.Append(']');
            }
            else if (value is float single)
            {
                builder.Append(single.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is double || value is decimal)
            {
                builder.Append(System.Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is int || value is uint || value is long || value is ulong || value is short || value is ushort
                     || value is byte || value is sbyte)
            {
                builder.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (var c in text)
            {
                var escape = c == '"' ? "\\\"" : c == '\\' ? "\\\\" : c == '\b' ? "\\b" : c == '\f' ? "\\f"
                             : c == '\n' ? "\\n" : c == '\r' ? "\\r" : c == '\t' ? "\\t" : null;
                if (escape != null)
                {
                    builder.Append(escape);
                }
                else if (c < ' ' || c > '~')
                {
                    builder.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    builder.Append(c);
                }
            }
            builder.Append('"');
        }
    }
}
