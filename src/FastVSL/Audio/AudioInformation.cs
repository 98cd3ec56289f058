/*
 * Reads values from ffprobe's key=value text output and stores the duration in seconds. Duration
 * stays 0 when the key is missing or fails to parse.
 */
using System;
using System.Globalization;

namespace FastVSL.Audio
{
    public class AudioInformation
	{
		public float Duration;
		private const string DURATION_KEY = "duration=";
		private const string CODEC_NAME_KEY = "codec_long_name=";


		public void ParseData(string info)
		{
			string durationStr = GetKeyValue(info, DURATION_KEY);
			// The invariant culture makes "12.5" parse the same on every locale; on failure
			// TryParse writes 0.
			float.TryParse(durationStr, NumberStyles.Float, CultureInfo.InvariantCulture, out Duration);

			GetKeyValue(info, CODEC_NAME_KEY);
		}

		/// <summary>
		/// Returns the trimmed text after the first match of key up to the next line break, so
		/// "duration=12.5\n" gives "12.5". It returns an empty string if the key is absent or no
		/// line break follows it.
		/// </summary>
		private string GetKeyValue(string info, string key)
		{
			string result = string.Empty;
			int keyIndex = info.IndexOf(key, StringComparison.Ordinal);
			if (keyIndex > -1)
			{
				int lastIndex = info.IndexOfAny(new[] {'\n', '\r'}, keyIndex);
				if (lastIndex > -1)
				{
                    int startIndex = keyIndex + key.Length;
                    int length = lastIndex - startIndex;
					result = info.Substring(startIndex, length);
					result = result.Trim();
				}
			}
			return result;
		}
	}
}
