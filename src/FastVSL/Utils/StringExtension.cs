using System.Linq;
using FastVSL.Internationalization;
using JetBrains.Annotations;

namespace FastVSL.Utils
{
    public static class StringExtension
    {
        /// <summary>
        /// The backslash comes first so backslashes added for later characters are not escaped
        /// again.
        /// </summary>
        private static readonly string[] _escapeSequences = {@"\", @"'", "\"", " "};

        /// <summary>
        /// Escape quotes and convert whitespace to "\ ", so the string can be used as a flag in command-lines.
        /// </summary>
        public static string ToLiteral(this string input)
        {
            return _escapeSequences.Aggregate(input, (current, element) => current.Replace(element, @"\" + element));
        }

        public static string Localize(this string key)
        {
            // Looks up translated text by key.
            return Localization.Localize(key);
        }

        public static string Localize([NotNull] this string keyFormat, [NotNull] params object[] args)
        {
            return Localization.Localize(keyFormat, args);
        }
    }
}
