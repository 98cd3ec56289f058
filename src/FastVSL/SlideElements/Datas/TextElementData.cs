/*
 * Data for a text element: text, font, size, style, alignment, color, list marker, effect string,
 * character limit and line type. ToJson writes enums by name and the color as four 0–255 integers
 * separated by commas. FromObject parses them back but does not restore the base id or order.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.SlideElements.Datas
{
    public sealed class TextElementData : BaseSlideElement
    {
        private const string _TEXT_PROPERTY_NAME = "Text";
        public const string FONT_NAME_PROPERTY_NAME = "FontName";
        public const string FONT_SIZE_PROPERTY_NAME = "FontSize";
        public const string STYLE_PROPERTY_NAME = "Style";
        public const string ALIGNMENT_PROPERTY_NAME = "Alignment";
        public const string FONT_COLOR_PROPERTY_NAME = "FontColor";

        private const string _MARKER_TYPE_PROPERTY_NAME = "MarkerType";

        private const string _FX_PROPERTY_NAME = "TextFx";
        private const string _CHAR_LIMIT_PROPERTY_NAME = "CharLimit";
        private const string _MULTI_LINE_PROPERTY_NAME = "MultiLine";

        public TextElementData()
        {
            // MarkerType is left at its enum default.
            Text = "Double click to edit";
            FontName = "Arial";
            FontSize = 82;
            Style = FontStyle.Normal;
            Alignment = TextAnchor.UpperCenter;
            FontColor = Color.white;
            TextFx = string.Empty;
            CharacterLimit = 16000;
            MultiLine = InputField.LineType.MultiLineNewline;
        }

        /// <summary>
        /// Keeps the source's id and order through the base copy.
        /// </summary>
        public TextElementData(TextElementData source) : base(source)
        {
            Text = source.Text;
            FontName = source.FontName;
            FontSize = source.FontSize;
            Style = source.Style;
            Alignment = source.Alignment;
            FontColor = source.FontColor;
            TextFx = source.TextFx;
            CharacterLimit = source.CharacterLimit;
            MultiLine = source.MultiLine;
            MarkerType = source.MarkerType;
        }

        public string Text { get; set; }

        public string FontName { get; set; }

        public int FontSize { get; set; }

        public FontStyle Style { get; set; }

        public TextAnchor Alignment { get; set; }

        public Color FontColor { get; set; }

        public ListMarkerType MarkerType { get; set; }

        public string TextFx { get; set; }

        public int CharacterLimit { get; set; }

        public InputField.LineType MultiLine { get; set; }

        public override SlideElementType Type
        {
            get
            {
                return SlideElementType.Text;
            }
        }

        public override Hashtable ToJson()
        {
            var result = base.ToJson();

            result.Add(_TEXT_PROPERTY_NAME, Text);
            result.Add(FONT_NAME_PROPERTY_NAME, FontName);
            result.Add(FONT_SIZE_PROPERTY_NAME, FontSize);
            result.Add(STYLE_PROPERTY_NAME, Style.ToString());
            result.Add(ALIGNMENT_PROPERTY_NAME, Alignment.ToString());
            // Each 0–1 channel is scaled to 0–255 and rounded. Example: white becomes
            // "255,255,255,255", and a channel of 0.2 becomes 51.
            result.Add(FONT_COLOR_PROPERTY_NAME, string.Format("{0},{1},{2},{3}", 
                                                                            Mathf.RoundToInt(FontColor.r * 255f), 
                                                                            Mathf.RoundToInt(FontColor.g * 255f),
                                                                            Mathf.RoundToInt(FontColor.b * 255f),
                                                                            Mathf.RoundToInt(FontColor.a * 255f)));
            result.Add(_MARKER_TYPE_PROPERTY_NAME, MarkerType.ToString());
            result.Add(_FX_PROPERTY_NAME, TextFx);
            result.Add(_CHAR_LIMIT_PROPERTY_NAME, CharacterLimit);
            result.Add(_MULTI_LINE_PROPERTY_NAME, MultiLine.ToString());

            return result;
        }

        /// <summary>
        /// A null table changes nothing. Every key except the effect is required: Enum.Parse throws
        /// on a missing name, and a missing color fails at Split. A missing size or limit becomes
        /// 0.
        /// </summary>
        public void FromObject(Hashtable value)
        {
            if (value == null)
            {
                return;
            }

            Text = value[_TEXT_PROPERTY_NAME] as string;
            FontName = value[FONT_NAME_PROPERTY_NAME] as string;
            FontSize = Convert.ToInt32(value[FONT_SIZE_PROPERTY_NAME]);

            string style = value[STYLE_PROPERTY_NAME] as string;
            // Enum.Parse is case-sensitive and also accepts numeric strings.
            Style = (FontStyle)Enum.Parse(typeof(FontStyle), style);

            string alignment = value[ALIGNMENT_PROPERTY_NAME] as string;
            Alignment = (TextAnchor)Enum.Parse(typeof(TextAnchor), alignment);

            string fontColor = value[FONT_COLOR_PROPERTY_NAME] as string;
            string[] split = fontColor.Split(',');
            // "255,128,0,255" gives about (1, 0.502, 0, 1). A part above 255 makes Convert.ToByte
            // throw, fewer than four parts throw on indexing, and rounding to bytes can shift a
            // channel slightly on a save/load round trip.
            FontColor = new Color(Convert.ToByte(split[0]) / 255f,
                                  Convert.ToByte(split[1]) / 255f,
                                  Convert.ToByte(split[2]) / 255f,
                                  Convert.ToByte(split[3]) / 255f);

            string markerType = value[_MARKER_TYPE_PROPERTY_NAME] as string;
            MarkerType = (ListMarkerType)Enum.Parse(typeof(ListMarkerType), markerType);

            // Only the effect key may be absent, in which case it becomes empty; a present
            // non-string value becomes null.
            TextFx = !value.ContainsKey(_FX_PROPERTY_NAME) ? string.Empty : value[_FX_PROPERTY_NAME] as string;
            CharacterLimit = Convert.ToInt32(value[_CHAR_LIMIT_PROPERTY_NAME]);

            string lineData = value[_MULTI_LINE_PROPERTY_NAME] as string;
            MultiLine = (InputField.LineType)Enum.Parse(typeof(InputField.LineType), lineData);
        }
    }
}
