using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using MiniJSON;

namespace FastVSL.Utils.Text
{
	/// <summary>
	/// Util class to cast a JSON string or an existing dictionary to a hashtable.
	/// </summary>
	public static class JsonUtils
	{
		public static Hashtable FromString(string json)
		{
			var result = new Hashtable();
			// The top-level JSON must be an object; anything else fails the cast or the loop.
			var dict = (Dictionary<string, object>)Json.Deserialize(json);
			foreach (var keyValuePair in dict)
			{
				result.Add(keyValuePair.Key, keyValuePair.Value);
			}

			return result;
		}

		public static Hashtable FromDictionary(Dictionary<string, object> dict)
		{
			var result = new Hashtable();
			foreach (var item in dict)
			{
				result.Add(item.Key, item.Value);
			}

			return result;
		}

		/// <summary>
		/// Every key must be a string: other keys become null through the as cast, and ToDictionary
		/// throws on a null key.
		/// </summary>
		public static string ToString(Hashtable hash)
		{
			// Convert the Hashtable keys to strings.
			Dictionary<string, object> dict = hash.Cast<DictionaryEntry>()
			                                      .ToDictionary(entry => entry.Key as string, entry => entry.Value);

			return Json.Serialize(dict);
		}
	}
}
