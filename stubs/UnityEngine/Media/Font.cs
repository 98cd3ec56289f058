// Stand-in for Unity's UnityEngine.Font, CharacterInfo, TextGenerator and TextGenerationSettings (engine
// host; not rebuilt): fonts measure with a plain fixed metric, advance = half the font size and line
// height = the font size; no glyphs are rasterised.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    /// <summary>
    /// Unity's HorizontalWrapMode also has Overflow = 1. Here only Wrap exists, so Layout falls
    /// back to unbounded width only when generationExtents.x is zero or less.
    /// </summary>
    public enum HorizontalWrapMode
    {
        Wrap = 0
    }

    /// <summary>
    /// Unity's VerticalWrapMode also has Overflow = 1. Here only Truncate exists, so Layout can
    /// skip truncation only through a non-positive extents height or generateOutOfBounds.
    /// </summary>
    public enum VerticalWrapMode
    {
        Truncate = 0
    }

    public struct CharacterInfo
    {
        public int glyphWidth { get; set; }
        public int glyphHeight { get; set; }
    }

    public class Font : Object
    {
        // What GetOSInstalledFontNames reports (the OS font list is a device).
        private static readonly string[] s_InstalledFontNames = { "Arial", "Arial Rounded MT Bold", "Courier New", "Georgia", "Times New Roman", "Verdana" };

        private readonly HashSet<string> m_Requested = new HashSet<string>();

        public Font()
        {
            fontSize = 16;
        }

        public Font(string name) : this()
        {
            this.name = name;
            fontNames = new[] { name };
        }

        public string[] fontNames { get; set; } = new string[0];
        public int fontSize { get; private set; }

        // The fixed metric: every character advances half the size; glyph boxes are advance x size.
        internal static int Advance(int size) { return (int)Math.Round(size * 0.5); }

        public static string[] GetOSInstalledFontNames()
        {
            return (string[])s_InstalledFontNames.Clone();
        }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            return new Font(fontname) { fontSize = size };
        }

        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
            foreach (char c in characters ?? "")
            {
                m_Requested.Add(Key(c, size, style));
            }
        }

        private string Key(char c, int size, FontStyle style)
        {
            return c + "|" + (size == 0 ? fontSize : size) + "|" + style;
        }

        // Like a dynamic font, a character is only found after it was requested at that size and style.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            info = default(CharacterInfo);
            if (!m_Requested.Contains(Key(ch, size, style)))
            {
                return false;
            }
            int s = size == 0 ? fontSize : size;
            int adv = Advance(s);
            info = new CharacterInfo { glyphWidth = adv, glyphHeight = s };
            return true;
        }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    // Lays text out in lines with the fixed metric of Font: word wrap at the extents' width (scaled by
    // scaleFactor), line height = size * lineSpacing, vertical truncation decides the visible characters.
    public class TextGenerator
    {
        private static readonly Regex s_RichTag = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);
        private readonly List<string> m_Lines = new List<string>();
        private int m_Size;
        private float m_LineHeight;
        private float m_Width;

        public int characterCount { get; private set; }
        public int characterCountVisible { get; private set; }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            Layout(str, settings);
            return m_Width;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            Layout(str, settings);
            return m_Lines.Count == 0 ? 0f : m_Size + (m_Lines.Count - 1) * m_LineHeight;
        }

        private void Layout(string str, TextGenerationSettings settings)
        {
            m_Lines.Clear();
            string text = str ?? "";
            if (settings.richText)
            {
                text = s_RichTag.Replace(text, "");
            }
            float scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
            int baseSize = settings.fontSize > 0 ? settings.fontSize : settings.font != null ? settings.font.fontSize : 14;
            // Unity's best fit searches between resizeTextMinSize and resizeTextMaxSize for the
            // largest size that fits the extents. Here the maximum is always taken, whatever the
            // text length. For example, max 40 and min 10 with a scale of 1 lays out at 40 even
            // when that truncates lines.
            if (settings.resizeTextForBestFit && settings.resizeTextMaxSize > 0)
            {
                baseSize = settings.resizeTextMaxSize;
            }
            m_Size = (int)Math.Round(baseSize * scale);
            int advance = Font.Advance(m_Size);
            m_LineHeight = m_Size * (settings.lineSpacing != 0f ? settings.lineSpacing : 1f);
            float maxWidth = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f
                ? settings.generationExtents.x * scale
                : float.PositiveInfinity;
            int perLine = advance > 0 && !float.IsInfinity(maxWidth) ? Math.Max(1, (int)(maxWidth / advance)) : int.MaxValue;

            string[] paragraphs = text.Replace("\r\n", "\n").Split('\n');
            var consumed = new List<int>();
            for (int p = 0; p < paragraphs.Length; p++)
            {
                WrapParagraph(paragraphs[p], perLine);
                while (consumed.Count < m_Lines.Count)
                {
                    consumed.Add(m_Lines[consumed.Count].Length);
                }
                if (p < paragraphs.Length - 1)
                {
                    consumed[consumed.Count - 1]++;
                }
            }

            characterCount = text.Length;
            m_Width = 0f;
            foreach (string line in m_Lines)
            {
                m_Width = Math.Max(m_Width, line.TrimEnd(' ').Length * advance);
            }

            int visibleLines = m_Lines.Count;
            if (settings.verticalOverflow == VerticalWrapMode.Truncate && settings.generationExtents.y > 0f && !settings.generateOutOfBounds)
            {
                float maxHeight = settings.generationExtents.y * scale;
                visibleLines = 0;
                while (visibleLines < m_Lines.Count && m_Size + visibleLines * m_LineHeight <= maxHeight + 0.001f)
                {
                    visibleLines++;
                }
            }
            int visible = 0;
            for (int i = 0; i < visibleLines; i++)
            {
                visible += consumed[i];
            }
            characterCountVisible = Math.Min(visible, characterCount);
        }

        private void WrapParagraph(string paragraph, int perLine)
        {
            var line = new StringBuilder();
            int i = 0;
            while (i < paragraph.Length)
            {
                int end = i;
                while (end < paragraph.Length && paragraph[end] != ' ')
                {
                    end++;
                }
                string word = paragraph.Substring(i, end - i);
                bool hasSpace = end < paragraph.Length;
                if (line.Length > 0 && line.Length + word.Length > perLine)
                {
                    m_Lines.Add(line.ToString());
                    line.Clear();
                }
                while (word.Length > perLine)
                {
                    m_Lines.Add(word.Substring(0, perLine));
                    word = word.Substring(perLine);
                }
                line.Append(word);
                if (hasSpace)
                {
                    line.Append(' ');
                }
                i = end + 1;
            }
            m_Lines.Add(line.ToString());
        }
    }
}
