/*
 * Converts between Color32 channels and hex strings in RRGGBBAA order. For example,
 * Color32(255,128,0,255) becomes "FF8000FF".
 */
using UnityEngine;

namespace FastVSL.Utils.Text
{
	public static class ColorUtils
	{
		public static string ColorToHex(Color32 color)
		{
			return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
		}

		/// <summary>
		/// Strips every "0x" and "#", reads the first six digits as RR, GG and BB, and reads alpha
		/// only when exactly eight digits remain; otherwise alpha is 255. The Color32 result is
		/// converted to Color on return.
		/// </summary>
		public static Color HexToColor(string hex)
		{
			hex = hex.Replace("0x", string.Empty);
			hex = hex.Replace("#", string.Empty);
			byte a = 255;
			byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
			if (hex.Length == 8)
			{ // a-value in RRGGBBAA
				a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
			}
			return new Color32(r, g, b, a);
		}
	}
}
