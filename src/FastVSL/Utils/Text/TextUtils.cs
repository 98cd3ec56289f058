/*
 * Text helpers: truncation with an ellipsis, a whitespace check as a string extension, and glyph
 * sizes read from a Unity Font.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.Utils.Text
{
	public static class TextUtils
	{
		/// <summary>
		/// A single TextGenerator that is handed out to every caller of GetGenerator.
		/// </summary>
		private static readonly TextGenerator _textGenerator = new TextGenerator();

		private const string _SHORT_CUT_TEXT = "...";

		public static TextGenerator GetGenerator()
		{
			return _textGenerator;
		}

		/// <summary>
		/// Cuts the text to textLength characters and then appends "...", so the result can be
		/// three characters longer than the limit. For example, ("abcdef", 3) gives "abc...".
		/// </summary>
		public static string GetShortFormatText(string text, int textLength)
		{
			if (text.Length > textLength)
			{
				text = text.Substring(0, textLength) + _SHORT_CUT_TEXT;
			}
			return text;
		}

		public static bool IsNullOrWhiteSpace(this string value)
		{
			return value == null || value.Trim().Length == 0;
		}

		public static GliphSize GetGlyphSize([NotNull] Font font, char symbol, int size, FontStyle style)
		{
			CharacterInfo charInfo;
			// If the glyph is not yet in the font texture, it is requested at this size and style
			// and then read again.
			if (!font.GetCharacterInfo(symbol, out charInfo, size, style))
			{
				font.RequestCharactersInTexture(symbol.ToString(), size, style);
				font.GetCharacterInfo(symbol, out charInfo, size, style);
			}
			return new GliphSize { Width = charInfo.glyphWidth, Height = charInfo.glyphHeight };
		}

		public static int GetMaxCharacterWidth(string fontName, int size, FontStyle style)
		{
			Font font = FontManager.Singleton.GetFont(fontName);
			// 'W' is measured and its width is used as the width for the whole font.
			char character = 'W';
			return GetGlyphSize(font, character, size, style).Width;
		}
	}
}
