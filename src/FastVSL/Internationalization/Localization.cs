/*
 * Loads the lang-en CSV from Resources in Start, skips its header row and builds a key-to-text
 * table, which the static Localize methods serve; any key missing from the table comes back
 * unchanged. Start sets the static instance, so Localize needs it to have run first.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.Internationalization
{
	public class Localization : MonoBehaviour
	{
		private static Localization _localization;
		private readonly Hashtable _langHash = new Hashtable();

		public static Localization Singleton => _localization;

		private void Start()
		{
			DontDestroyOnLoad(transform.gameObject);
			_localization = this;
			var langCsv = (TextAsset) Resources.Load("Localization/lang-en", typeof(TextAsset));
			string[] sheet = langCsv.text.Split('\n');
			bool first = true;

			foreach (string row in sheet)
			{
				if (first)
				{
					first = false;
					continue;
				}

				AddToLangMap(row.Trim(), ',', '"');
			}
		}

		public static string Localize(string key)
		{
			Hashtable localizationTable = Singleton._langHash;
			return !localizationTable.ContainsKey(key) ? key : (string) localizationTable[key];
		}

		public static string Localize(string key, params object[] args)
		{
			object[] newArgs = new object[args.Length];

			for (int i = 0; i < args.Length; i++)
			{
				// String arguments are localized too before formatting, e.g. Localize("k", "a", 3)
				// formats the text for k with the text for a and the number 3.
				newArgs[i] = args[i] is string ? Localize((string) args[i]) : args[i];
			}

			return string.Format(Localize(key), newArgs);
		}

		/// <summary>
		/// Trims the text and removes one pair of surrounding double quotes; doubled quotes inside
		/// are kept as they are.
		/// </summary>
		private static string Dequote(string data)
		{
			if (string.IsNullOrEmpty(data))
			{
				return string.Empty;
			}

			var ret = data.Trim();

			if (ret.Length < 2)
			{
				return ret;
			}

			bool quoted = ret[0] == '\"' && ret[ret.Length - 1] == '\"';
			return !quoted ? ret : ret.Substring(1, ret.Length - 2);
		}

		/// <summary>
		/// Splits a row at its first comma outside quotes, e.g. "a,b",c gives key a,b and value c.
		/// Rows with no such comma are dropped, and for a duplicate key the first row wins.
		/// </summary>
		private void AddToLangMap(string csv, char splitter, char escapeChar)
		{
			int i = 0;
			bool iskeyTurn = true;

			int middleIndex = -1;
			for (; i < csv.Length; i++)
				if (csv[i] == splitter)
				{
					if (iskeyTurn)
					{
						middleIndex = i;
						break;
					}
				}
				else if (csv[i] == escapeChar)
				{
					// Outside quotes, a doubled quote is stepped over without toggling; inside
					// quotes, each quote toggles.
					if (iskeyTurn && i < csv.Length - 1 && csv[i + 1] == escapeChar)
						// skip the next escape
						i++;
					else
						// toggle escape
						iskeyTurn = !iskeyTurn;
				}

			if (middleIndex >= 0 && middleIndex < csv.Length)
			{
				string key = Dequote(csv.Substring(0, middleIndex));
				string value = csv.Substring(middleIndex + 1, csv.Length - middleIndex - 1);

				if (!_langHash.ContainsKey(key))
				{
					_langHash.Add(key, Dequote(value));
				}
			}
		}
	}
}
