/*
 * Singleton, created by a static field initializer, that builds a font list from every
 * OS-installed font name and a size list from a fixed table; the constructor hands both builds to
 * TaskUtil.RunInMainThread. GetFont looks fonts up by name and falls back to the Arial font.
 */
using System;
using System.Collections.Generic;
using FastVSL.Utils;
using UnityEngine;

namespace FastVSL
{
	public class FontManager
	{
		private static readonly FontManager _singletonInstance = new FontManager();

		/// <summary>
		/// Index 17 of the size table holds 82.
		/// </summary>
		public const int INDEX_OF_DEFAULT_FONT_SIZE = 17;
		public const string NAME_OF_ALWAYS_AVAILABLE_FONT = "Arial";
		public const string NAME_OF_DEFAULT_FONT = "Arial rounded MT Bold";

		private Font _standartFont;

		public static FontManager Singleton => _singletonInstance;

		public List<Font> ListOfFonts => _listOfFonts;

		public List<int> FontSize => _fontSize;

		private readonly int[] _fontSizes = {
			8,
			10,
			12,
			14,
			16,
			18,
			20,
			24,
			28,
			32,
			36,
			40,
			46,
			52,
			58,
			64,
			70,
			82,
			100,
			120,
			160,
			200
		};
		private readonly List<Font> _listOfFonts = new List<Font>();
		/// <summary>
		/// FontSize returns whichever list this field holds at the time of the call;
		/// CreateFontSizeList replaces it, so a list fetched before then stays empty.
		/// </summary>
		private List<int> _fontSize = new List<int>();

		private FontManager()
		{
			TaskUtil.RunInMainThread(() =>
			{
				CreateFontSizeList();
				CreateFontsList();
			});
		}

		private void CreateFontSizeList()
		{
			_fontSize = new List<int>(_fontSizes);
		}

		private void CreateFontsList()
		{
			foreach (string fontName in Font.GetOSInstalledFontNames())
			{
				var font = Font.CreateDynamicFontFromOSFont(fontName, 24);

				// This match is exact and case-sensitive; if several fonts are named Arial the
				// last one wins, and if there are none the fallback stays null.
				if (font.name.Equals(NAME_OF_ALWAYS_AVAILABLE_FONT))
				{
					_standartFont = font;
				}

				_listOfFonts.Add(font);
			}
		}

		public Font GetFont(string fontName)
		{
			// The name match ignores case; names that don't match get the Arial fallback.
			Font result = _listOfFonts.Find(item => string.Compare(item.name, fontName, StringComparison.OrdinalIgnoreCase) == 0);
			return result ?? _standartFont;
		}
	}
}
